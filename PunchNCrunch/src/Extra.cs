/*
 * A bubble image that flies along a line with a sideways wobble and then plays an explosion.
 * Extras drives the flight through MoveAction_OnUpdate and MoveAction_Finished. Explode queues its
 * own action on the parent's ActionManager, so the parent must be an Extras. Creating an extra
 * raises its template's instance count and a finished explosion lowers it, which switches the
 * template's gestures on and off.
 */
using System;
using Purple.Graphics.Gui;
using Purple.Math;
using Purple.Actions;
using Action = Purple.Actions.Action;

namespace PunchNCrunch
{
    public class Extra : AnimatedImage
    {
        public ExtraTemplate Template;
        public Vector2 from = Vector2.Zero;
        public Vector2 to = Vector2.One;
        private bool removed = false;
        private bool exploded = false;
        public bool Exploded { get { return exploded; } }

        public Extra(ExtraTemplate template, Vector2 from, Vector2 to)
            : base(template.Textures)
        {
            template.Instances++;
            Template = template;
            Alpha = 0.7f;
            Anchor = Anchor.Centered;
            this.from = from;
            this.to = to;
            Position = from;
        }

        public void MoveAction_OnUpdate(IAction action, float t)
        {
            if (!exploded)
            {
                // Moves linearly from from to to as t goes from 0 to 1, plus a perpendicular
                // wobble of at most 0.05. At t=0.5 it is the midpoint shifted by Sin(10)*0.05.
                Position = from + (to - from) * t + Vector2.Ortho(Vector2.Unit(to - from)) * (Trigonometry.Sin(t * 20f) * 0.05f);
                Scale = new Vector2(1 + Trigonometry.Sin(t * 40f) * 0.2f, 1 + Trigonometry.Sin(t * 28f) * 0.2f);
            }
        }

        public void MoveAction_Finished(IAction action)
        {
            // A bubble popped on its way has exploded and gone already.
            if (!exploded)
                Explode();
        }

        public void Explode()
        {
            exploded = true;
               
            Action explode = new Action("Explode",0.4f);
            explode.OnSimpleUpdate += new SimpleActionUpdateHandler(explode_OnSimpleUpdate);
            explode.SimpleFinished += new SimpleActionHandler(explode_SimpleFinished);
            (Parent as Extras).ActionManager.Add(explode);
        }

        private void explode_OnSimpleUpdate(float t)
        {
            // Frame runs from 0 up to Frames-1: with 10 frames, t=1 gives 9.9, truncated to 9.
            // Scale grows from 1 to 2 and alpha falls from 1 to 0.5.
            Frame = (int)(t * 0.99f * Frames);
            Scale = new Vector2(t+1, t+1);
            Alpha = 1 - t * 0.5f;
        }

        private void explode_SimpleFinished()
        {
            // The extra is gone, so its template's gestures are disabled once no other is left.
            Template.Instances--;
            Remove();
        }

    }
}

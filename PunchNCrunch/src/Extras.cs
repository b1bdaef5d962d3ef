/*
 * Holds the flying bubbles on screen and links the player's gestures to them. The constructor
 * builds one template per special attack icon and one per power-up type, and gathers all their
 * gestures into one collection for Match. AddExtra spawns a bubble on a random path and drives it
 * with a five-second move action on this group's ActionManager, which OnRender ticks. Activate
 * explodes the first intact bubble whose template owns the given gesture and raises OnExplode.
 */
using System;
using Purple.Graphics.Gui;
using Purple.Graphics.Core;
using Purple.AI;
using Purple.Math;
using Purple.Actions;
using Action = Purple.Actions.Action;

namespace PunchNCrunch
{
    public partial class Extras : GuiGroup
    {
        private Boxer player;

        private ExtraTemplate[] extraTemplates;

        public ExplodeHandler OnExplode;
        private ActionManager actionManager=new ActionManager();
        public ActionManager ActionManager { get { return actionManager; } }
        private Gestures gestures;

        /// <summary>
        /// One special move bubble for each special attack icon of the player, then one for each
        /// power-up. Each is popped by the player's own gestures named after the attack or the
        /// power-up, which are only enabled while such a bubble is on screen.
        /// </summary>
        public Extras(Boxer player)
        {
            this.player = player;
            gestures = new Gestures();

            // The first frame shows the bubble, the rest is its explosion.
            ITexture2d[] explosion = (ITexture2d[])Graphics.Get("Explosion");
            // Sized as the number of special icons plus the inclusive span of enum values from
            // DoubleDamage to Invulnerable. With 2 special icons and a span of 3, that is 5
            // entries, special moves first.
            extraTemplates = new ExtraTemplate[ExtraCount(player) + (ExtraType.Invulnerable - ExtraType.DoubleDamage + 1)];
            int index = 0;
            for (int i = 0; i < player.Icons.Length; i++)
            {
                // Uses the same test as ExtraCount, so this loop fills exactly the slots counted
                // for special moves.
                if (player.Icons[i].Name.IndexOf("Attack.Special") != -1)
                {
                    extraTemplates[index++] = new ExtraTemplate(ExtraType.SpecialMove,
                        Combine(player.Icons[i].Texture, explosion), player.Gestures.FindAll(player.Icons[i].Name));
                }
            }
            // Relies on the power-up values being contiguous between the two bounds, since every
            // value in the span gets a template and a texture named after it.
            for (ExtraType type = ExtraType.DoubleDamage; type <= ExtraType.Invulnerable; type++)
            {
                extraTemplates[index++] = new ExtraTemplate(type,
                    Combine(Graphics.GetTexture("Extra_" + type), explosion), player.Gestures.FindAll(type.ToString()));
            }

            // Every template's gestures join one collection, so Match can recognise any of them in
            // a single call.
            for (int i = 0; i < extraTemplates.Length; i++)
            {
                gestures.AddRange(extraTemplates[i].Gestures);
            }
        }

        /// <summary>
        /// A random path from one side of the screen to the other, e.g. from (0.1, 0.3) to (0.9,
        /// 0.7); half of the extras fly from right to left.
        /// </summary>
        private void CalcPath(out Vector2 from, out Vector2 to)
        {
            // x is fixed at 0.1 and 0.9, and each y is drawn from [0.2, 0.8).
            from = new Vector2(0.1f, 0.2f + (float)GameData.Random.NextDouble() * 0.6f);
            to = new Vector2(0.9f, 0.2f + (float)GameData.Random.NextDouble() * 0.6f);
            if (GameData.Random.Next(2) == 0)
            {
                Vector2 swap = from;
                from = to;
                to = swap;
            }
        }

        private int ExtraCount(Boxer player)
        {
            int count = 0;
            for (int i = 0; i < player.Icons.Length; i++)
            {
                if (player.Icons[i].Name.IndexOf("Attack.Special")!=-1)
                {
                    count++;
                }
            }
            return count;
        }

        public override void OnRender(float deltaTime)
        {
            base.OnRender(deltaTime);
            // Ticks the move and explosion actions after the children are drawn.
            actionManager.Update(deltaTime);
        }

        private ITexture2d[] Combine(ITexture2d texture, ITexture2d[] textures)
        {
            ITexture2d[] result = new ITexture2d[textures.Length+1];
            result[0] = texture;
            for (int i = 0; i < textures.Length; i++)
            {
                result[i + 1] = textures[i];
            }
            return result;
        }
                       
        public void AddExtra(int index)
        {
           
            Vector2 from, to;
            CalcPath(out from, out to);
            Extra extra = new Extra(extraTemplates[index], from, to);
                       
            Children.Add(extra);

            // The extra's own handlers do the moving. After 5 seconds a bubble that is still
            // intact explodes by itself.
            Action moveAction = new Action("MoveAction",5f);
            moveAction.OnUpdate += new ActionUpdateHandler(extra.MoveAction_OnUpdate);
            moveAction.Finished += new ActionHandler(extra.MoveAction_Finished);
            actionManager.Add(moveAction);
        }
           
        public void AddExtra()
        {
            // Uniform over all templates, so each special move and each power-up is equally
            // likely.
            int index = GameData.Random.Next(extraTemplates.Length);
            AddExtra(index);
        }

        public Gesture Match(Gesture gesture,out float matchFactor)
        {
            return gestures.Match(gesture, out matchFactor);
        }

        public void Activate(Gesture gesture)
        {
            for (int i = 0; i < Children.Count; i++)
            {                
                // Every child is cast to Extra, so this group may hold only Extra objects.
                Extra extra = (Extra)Children[i];
                for (int j = 0; j < extra.Template.Gestures.Length; j++)
                {
                    if (extra.Template.Gestures[j] == gesture)
                    {
                        if (!extra.Exploded)
                        {
                            extra.Explode();
                            if (OnExplode != null)
                            {
                                OnExplode(extra);
                            }
                            // Stops after the first match, so one gesture pops at most one bubble.
                            // Bubbles that are already exploding are passed over.
                            return;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Shared data for one kind of extra: its type, animation textures and the gestures that pop it.
 * Setting Instances enables the gestures while the count is nonzero and disables them at zero, so
 * going from 1 to 0 disables them all.
 */
using Purple.Graphics.Core;
using Purple.AI;
using Purple.Graphics.Gui;
using Purple.Actions;
using Purple.Math;

namespace PunchNCrunch
{
    public class ExtraTemplate
    {
        public ExtraType ExtraType;
        public ITexture2d[] Textures;
        public Gesture[] Gestures;
        public int instances;

        public int Instances
        {
            get { return instances; }
            set { 
                instances = value;
                for (int i = 0; i < Gestures.Length; i++)
                {
                    Gestures[i].Enabled = (instances != 0);
                }
            }
        }

        public ExtraTemplate(ExtraType extraType,ITexture2d[] textures, Gesture[] gestures)
        {
            this.ExtraType = extraType;
            this.Textures = textures;
            this.Gestures = gestures;

            for (int i = 0; i < Gestures.Length; i++)
            {
                Gestures[i].Enabled = false;
            }

            // Set through the field rather than the property, since the gestures were just
            // disabled above.
            instances = 0;
        }
    }
}

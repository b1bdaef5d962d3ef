/*
 * Builds one renderable model from several named meshes under a path, each given a same-named .jpg
 * color texture loaded at a size scaled by GameData.TextureQuality. The first mesh becomes the
 * root and later ones are attached to it, and Render draws that combined model with the given
 * effect.
 */
using Purple;
using Purple.Graphics;
using Purple.Graphics.Geometry;
using Purple.Graphics.Effect;
using Purple.Graphics.Geometry.Importer;

namespace PunchNCrunch
{
    public class Setting: IRenderAble
    {
        Model model = null;

        /// <summary>
        /// Maps texture quality to a downscale factor: 0.5 or above gives full size, 0.2 up to 0.5
        /// gives half, lower gives a quarter; e.g. quality 0.3 turns a 512-pixel-wide texture into
        /// 256.
        /// </summary>
        private float GetScale()
        {
            if (GameData.TextureQuality >= 0.5f)
                return 1;
            else if (GameData.TextureQuality >= 0.2f)
                return 0.5f;
            else
                return 0.25f;
        }

        public Setting(string path, params string[] objects)
        {
            TextureManager manager = TextureManager.Instance;
            // The texture manager's file system is swapped to the engine's for these loads and put
            // back at the end, so later users of the manager get their own again.
            Purple.IO.IFileSystem oldSystem = manager.FileSystem;
            manager.FileSystem = Engine.Instance.FileSystem;
            for (int i = 0; i < objects.Length; i++)
            {
                BinaryModelImporter importer = new BinaryModelImporter(path + objects[i] + ".mesh");
                string filename = path + objects[i] + ".jpg";
                SurfaceDescription info = manager.GetSurfaceDescription(filename);
                float scale = GetScale();
                importer.Model.Mesh.Textures.Add(new Textures("color", manager.Load(filename, (int)(info.Width * scale), (int)(info.Height * scale))));
                // With no object names the loop never runs and model stays null.
                if (model == null)
                    model = importer.Model;
                else
                    model.AttachModel(importer.Model, -1);
            }
            manager.FileSystem = oldSystem;
        }

        #region IRenderable Members

        public void Render(IEffect effect)
        {
            model.Render(effect);
        }

        #endregion

    }
}

/*
 * Collects the texture file paths used by a 3D model by walking its model tree and, for each
 * geometry, its material tree, down to the brushes. A path is taken only from an ImageBrush whose
 * ImageSource is a BitmapImage with a non-null UriSource. Lights and other non-geometry models,
 * solid or gradient brushes, and images with no source URI add nothing. All paths go into one
 * shared list, which the public entry point then reduces to distinct strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;

namespace TalraNia.Multitouch.WPF
{
    public static class ExtractTextFrom3DModel
    {
        /// <summary>
        /// Returns each path once. Two materials pointing at the same texture file under the same
        /// URI string count as one. A model with no image textures gives an empty array.
        /// </summary>
        public static string[] ExtractTexture(Model3D model)
        {
            List<string> paths = new List<string>();
            ExtractTexture(model, paths);
            return paths.Distinct().ToArray();
        }

        /// <summary>
        /// Model groups are followed into every child, so nesting to any depth is covered. A null
        /// model or any other Model3D type falls through both casts and adds nothing.
        /// </summary>
        static void ExtractTexture(Model3D model, List<string> paths)
        {
            Model3DGroup model3DGroup = model as Model3DGroup;
            if (model3DGroup != null)
            {
                foreach (var item in model3DGroup.Children)
                {
                    ExtractTexture(item, paths);
                }
            }
            else
            {
                GeometryModel3D geometryModel3D = model as GeometryModel3D;
                if (geometryModel3D != null)
                {
                    ExtractTextureFromMaterial(geometryModel3D.BackMaterial, paths);
                    ExtractTextureFromMaterial(geometryModel3D.Material, paths);
                }
            }
        }

        /// <summary>
        /// The back material is visited before the front one. A null or unrecognised material
        /// matches none of the casts and is skipped. Material groups recurse like model groups.
        /// </summary>
        static void ExtractTextureFromMaterial(Material material, List<string> paths)
        {
            MaterialGroup materialGroup = material as MaterialGroup;
            if (materialGroup != null)
            {
                foreach (var item in materialGroup.Children)
                {
                    ExtractTextureFromMaterial(item, paths);
                }
            }
            else 
            {
                if (material as DiffuseMaterial != null)
                    ExtractTextureFromBrush((material as DiffuseMaterial).Brush, paths);
                else if (material as EmissiveMaterial != null)
                    ExtractTextureFromBrush((material as EmissiveMaterial).Brush, paths);
                else if (material as SpecularMaterial != null)
                    ExtractTextureFromBrush((material as SpecularMaterial).Brush, paths);
            }
        }

        /// <summary>
        /// The OriginalString is recorded as written, not resolved, so relative and absolute forms
        /// of one file stay distinct.
        /// </summary>
        static void ExtractTextureFromBrush(System.Windows.Media.Brush brush, List<string> paths)
        {
            System.Windows.Media.ImageBrush imageBrush = brush as System.Windows.Media.ImageBrush;
            if (imageBrush!=null)
            {
                BitmapImage img = imageBrush.ImageSource as BitmapImage;
                if (img != null)
                {
                    if (img.UriSource != null)
                    {
                         paths.Add(img.UriSource.OriginalString);
                    }
                }
            }
        }
    }
}

/*
 * Indexed read access to a set of images, giving each image's pixel size and horizontal and
 * vertical resolution, plus keyed per-image properties that can be set or all cleared; ItemCount
 * bounds the indexes.
 */
namespace DocumentCapture
{
    using System.Drawing;

    public interface IImageDatabase
    {
        Image GetImage(int imageIndex);

        Size GetImageSize(int imageIndex);
        
        float GetResolutionX(int imageIndex);
        
        float GetResolutionY(int imageIndex);
        
        void SetImageProperty(int index, string keyword, object value);

        object GetImageProperty(int index, string keyword);
        
        void ClearAllImageProperties();

        int ItemCount { get; }
    }
}

/*
 * Decodes image bytes into WPF bitmaps, reads those bytes back, and shrinks images to fit a
 * bounding box. ResizeImage passes the bytes and caller-supplied dimensions to CreateImage, which
 * decodes at a reduced pixel size. GetEncodedImageData then re-encodes the result as JPEG. Each
 * BitmapImage built here keeps a MemoryStream as its StreamSource, and that stream is what
 * BufferFromImage reads back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace DraveRo.Common.Services
{
    class ImageUtils
    {
        public static BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            BitmapImage image = new BitmapImage();
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            // Write leaves the position at the end; without rewinding, the decoder would start
            // reading past the data.
            stream.Seek(0, SeekOrigin.Begin);
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }

        public static Byte[] BufferFromImage(BitmapImage image)
        {
            // Works only when StreamSource is a MemoryStream, as it is for images built by
            // ImageFromBuffer or CreateImage. The whole stream is copied from position 0 wherever
            // it was left.
            int length = (int)image.StreamSource.Length;
            Byte[] imageBuffer = new Byte[length];

            MemoryStream stream = image.StreamSource as MemoryStream;
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(imageBuffer, 0, length);

            return imageBuffer;
        }

        public static Byte[] ResizeImage(Byte[] imageBytes, double actualWidth, double actualHeight, double desiredWidth, double desiredHeight)
        {
            ImageSource resizedImage = ImageUtils.CreateImage(imageBytes, actualWidth, actualHeight, desiredWidth, desiredHeight);
            // CreateImage returns null only when the bytes are null, so this branch hands that
            // null back. Any other input is re-encoded as JPEG, even when no scaling was needed.
            if (resizedImage != null)
            {
                return ImageUtils.GetEncodedImageData(resizedImage, ".jpeg");
            }
            else
            {
                return imageBytes;
            }
        }

        public static ImageSource CreateImage(byte[] imageData, double pixelWidth, double pixelHeight, double maxWidth, double maxHeight)
        {

            if (imageData == null)
            {
                return null;
            }

            // A ratio stays 1.0 on an axis that already fits, so the image is only ever shrunk,
            // never enlarged.
            Double heightRatio = 1.0;
            Double widthRatio = 1.0;

            if (pixelHeight > maxHeight)
            {
                heightRatio = maxHeight / pixelHeight;
            }
            if (pixelWidth > maxWidth)
            {
                widthRatio = maxWidth / pixelWidth;
            }

            // The smaller ratio wins, so both sides fit and the aspect ratio is kept. Example:
            // 1600x1200 into an 800x800 box gives widthRatio 0.5 and heightRatio 0.667, so zoom is
            // 0.5 and the decode size is 800x600.
            Double zoomRatio = Math.Min(heightRatio, widthRatio);

            // The dimensions come from the caller, not from the image data, so they must match the
            // real image for the aspect ratio to hold. Convert.ToInt32 rounds to the nearest
            // integer.
            int width = Convert.ToInt32(pixelWidth * zoomRatio);
            int height = Convert.ToInt32(pixelHeight * zoomRatio);

            BitmapImage bi = new BitmapImage();

            // Decode size, source and options are only accepted between BeginInit and EndInit.
            bi.BeginInit();
            bi.DecodePixelWidth = width;
            bi.DecodePixelHeight = height;
            bi.StreamSource = new MemoryStream(imageData);
            bi.CreateOptions = BitmapCreateOptions.None;
            bi.CacheOption = BitmapCacheOption.Default;

            bi.EndInit();

            return bi;

        }

        private static Byte[] GetEncodedImageData(System.Windows.Media.ImageSource image, String preferredFormat)
        {
            Byte[] result = null;
            BitmapEncoder encoder = null;
            // The extension is matched case-insensitively, so ".JPG" and ".jpg" pick the same
            // encoder.
            switch (preferredFormat.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case ".bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".tif":
                case ".tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".wmp":
                    encoder = new WmpBitmapEncoder();
                    break;
                default:
                    break;
            }

            // Anything other than a BitmapSource yields null. Otherwise the image becomes a single
            // frame, which is saved to a memory stream, rewound and copied into an array of
            // exactly the stream's length.
            if (image is BitmapSource)
            {
                MemoryStream ms = new MemoryStream();
                encoder.Frames.Add(BitmapFrame.Create(image as BitmapSource));
                encoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                result = new Byte[ms.Length];
                BinaryReader br = new BinaryReader(ms);
                br.Read(result, 0, (int)ms.Length);
                br.Close();
                ms.Close();
            }

            return result;
        }

        private static Byte[] LoadImageData(String filePath)
        {
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            // Reads the whole file in one call, sized by the file's length.
            Byte[] imageData = br.ReadBytes((Int32)fs.Length);
            br.Close();
            fs.Close();
            return imageData;
        }

        private static void SaveImageData(Byte[] imageData, String filePath)
        {
            // FileMode.Create replaces any existing file at the path.
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(imageData);
            bw.Close();
            fs.Close();
        }
    }
}

// Stand-in for the maker's Chukeh library (not to be had): images, image properties and media files.
// Only the signatures the project calls stand here; their work comes with the resources issue.
using System;

namespace Chukeh.IO
{
    public class CImage
    {
        public enum PositionMode { None, TopLeft, TopRight, Middle, BottomLeft, BottomRight, Center, Alter }

        public enum RotateMode { Left, Right }

        public static void ZoomImage(string Source, double Width, bool Enlarge, string Target) { throw new NotImplementedException(); }

        public static void ImageWatermark(string Source, string Watermark, int Padding, PositionMode Position, string Target) { throw new NotImplementedException(); }

        public static void TextWatermark(string Source, string Text, string Font, int Size, string Color, string Shadow, int Padding, PositionMode Position, string Target) { throw new NotImplementedException(); }

        public static void CenterImage(string Source, int Width, int Height, string Background, string Border, PositionMode Position, string Target) { throw new NotImplementedException(); }

        public static void MontageImage(string[] Sources, int Width, int Height, int Columns, int Padding, string Background, string Border, string Target) { throw new NotImplementedException(); }

        public static void RotateImage(string Source, RotateMode Mode, string Target) { throw new NotImplementedException(); }
    }

    public class CImageExif : IDisposable
    {
        public enum Orientations { Unknown }
        public enum ExposurePrograms { Unknown }
        public enum ExposureMeteringModes { Unknown }
        public enum FlashModes { Unknown }
        public enum LightSources { Unknown }

        public CImageExif(string FileName) { throw new NotImplementedException(); }

        public int Width;
        public int Height;
        public double ResolutionX;
        public double ResolutionY;
        public Orientations Orientation;
        public string EquipmentMaker;
        public string EquipmentModel;
        public DateTime DateTimeOriginal;
        public double ExposureTime;
        public ExposurePrograms ExposureProgram;
        public ExposureMeteringModes ExposureMeteringMode;
        public double Aperture;
        public double SubjectDistance;
        public double FocalLength;
        public FlashModes FlashMode;
        public LightSources LightSource;
        public int ISO;

        public void Dispose() { }
    }

    public class CFileInfo
    {
        public class FilePropertiesInfo
        {
            public int Width;
            public int Height;
            public string Camera;
            public string Album;
            public string Artist;
            public string Author;
            public string Category;
            public string Comments;
            public string Description;
            public string Duration;
            public string Number;
            public string SoundTrack;
            public string Subject;
            public string Title;
            public string Year;
            public string Company;
            public string Trademarks;
            public string Copyright;
        }

        public static void FFMpegFlv(string Source, string Program, int Position, int Duration, int Width, string Arguments, string Target) { throw new NotImplementedException(); }
        public static void FFMpegImage(string Source, string Program, int Position, string Target, out string Output) { throw new NotImplementedException(); }
        public static void FFMpegProperties(string Source, string Program, ref FilePropertiesInfo Info, out string Output) { throw new NotImplementedException(); }
        public static void MencoderFlv(string Source, string Program, int Position, int Duration, int Width, string Arguments, string Target) { throw new NotImplementedException(); }
        public static void MencoderAvi(string Source, string Program, int Position, int Duration, string Arguments, string Target) { throw new NotImplementedException(); }
        public static void GetProperties(string Source, ref FilePropertiesInfo Info) { throw new NotImplementedException(); }
        public static void PhotoShopImage(string Source, string Target) { throw new NotImplementedException(); }
        public static void PhotoShopProperties(string Source, ref FilePropertiesInfo Info) { throw new NotImplementedException(); }
        public static void FlashImage(string Source, string Target) { throw new NotImplementedException(); }
        public static void FlashProperties(string Source, ref FilePropertiesInfo Info) { throw new NotImplementedException(); }
        public static void IconThumb(string Source, string Target) { throw new NotImplementedException(); }
        public static void IconProperties(string Source, ref FilePropertiesInfo Info) { throw new NotImplementedException(); }
        public static void ApplicationIcon(string Source, string Target) { throw new NotImplementedException(); }
        public static void ApplicationProperties(string Source, ref FilePropertiesInfo Info) { throw new NotImplementedException(); }
        public static void ExtensionIcon(string Source, bool Large, string Target) { throw new NotImplementedException(); }
        public static string DocumentSummary(string Source) { throw new NotImplementedException(); }
    }
}

// Stand-in for the maker's Chukeh library (not to be had): images, image properties and media files.
// Images are drawn with System.Drawing (libgdiplus); each output is a JPEG whose folder is created.
// Audio and video go through Debian's ffmpeg and ffprobe in place of the maker's bundled Windows ffmpeg.exe
// and Mencoder.exe, which the Program arguments name; DOC documents go through Debian's catdoc.
// What only the Windows shell can do (type and program icons, Photoshop, Flash and icon files) is a plain
// stand-in: ExtensionIcon writes a blank placeholder JPEG, the others write nothing and leave the fields empty.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Chukeh.IO
{
    public class CImage
    {
        public enum PositionMode { None, TopLeft, TopRight, Middle, BottomLeft, BottomRight, Center, Alter }

        public enum RotateMode { Left, Right }

        static Color ToColor(string Value)
        {
            return ColorTranslator.FromHtml(string.IsNullOrEmpty(Value) ? "#FFFFFF" : Value);
        }

        /// <summary>Saves Image as a JPEG at Target, creating its folder.</summary>
        internal static void Save(Image Image, string Target)
        {
            CFile.CreatePath(Target);
            Image.Save(CFile.Local(Target), ImageFormat.Jpeg);
        }

        static Image Open(string Source)
        {
            using (FileStream Stream = File.OpenRead(CFile.Local(Source)))
            using (Image Image = Image.FromStream(Stream))
            {
                return new Bitmap(Image);
            }
        }

        /// <summary>Where a Width x Height piece stands in an AreaWidth x AreaHeight image, Padding from its edges.</summary>
        static Point Place(PositionMode Position, int AreaWidth, int AreaHeight, int Width, int Height, int Padding)
        {
            switch (Position)
            {
                case PositionMode.TopRight: return new Point(AreaWidth - Width - Padding, Padding);
                case PositionMode.BottomLeft: return new Point(Padding, AreaHeight - Height - Padding);
                case PositionMode.BottomRight: return new Point(AreaWidth - Width - Padding, AreaHeight - Height - Padding);
                case PositionMode.Middle:
                case PositionMode.Center: return new Point((AreaWidth - Width) / 2, (AreaHeight - Height) / 2);
                default: return new Point(Padding, Padding);
            }
        }

        /// <summary>Scales Source to Width, keeping its proportions; a narrower image is enlarged only where Enlarge.</summary>
        public static void ZoomImage(string Source, double Width, bool Enlarge, string Target)
        {
            using (Image Image = Open(Source))
            {
                double Scale = Image.Width > Width || Enlarge ? Width / Image.Width : 1d;
                using (Bitmap Zoom = new Bitmap(Image, Math.Max(1, (int)Math.Round(Image.Width * Scale)), Math.Max(1, (int)Math.Round(Image.Height * Scale))))
                {
                    Save(Zoom, Target);
                }
            }
        }

        /// <summary>Draws the image Watermark on Source at Position.</summary>
        public static void ImageWatermark(string Source, string Watermark, int Padding, PositionMode Position, string Target)
        {
            using (Image Image = Open(Source))
            using (Image Mark = Open(Watermark))
            using (Graphics Graphics = Graphics.FromImage(Image))
            {
                Graphics.DrawImage(Mark, new Rectangle(Place(Position, Image.Width, Image.Height, Mark.Width, Mark.Height, Padding), Mark.Size));
                Save(Image, Target);
            }
        }

        /// <summary>Writes Text on Source at Position in the Color given, over its Shadow one pixel down and right.</summary>
        public static void TextWatermark(string Source, string Text, string Font, int Size, string Color, string Shadow, int Padding, PositionMode Position, string Target)
        {
            using (Image Image = Open(Source))
            using (Graphics Graphics = Graphics.FromImage(Image))
            using (Font Face = new Font(Font, Size, GraphicsUnit.Pixel))
            using (SolidBrush Fore = new SolidBrush(ToColor(Color)), Back = new SolidBrush(ToColor(Shadow)))
            {
                Size Measure = Graphics.MeasureString(Text, Face).ToSize();
                Point At = Place(Position, Image.Width, Image.Height, Measure.Width, Measure.Height, Padding);
                Graphics.DrawString(Text, Face, Back, At.X + 1, At.Y + 1);
                Graphics.DrawString(Text, Face, Fore, At.X, At.Y);
                Save(Image, Target);
            }
        }

        /// <summary>Fits Source into a Width x Height image on the Background colour, centred, with a one-pixel Border.</summary>
        public static void CenterImage(string Source, int Width, int Height, string Background, string Border, PositionMode Position, string Target)
        {
            using (Image Image = Open(Source))
            using (Bitmap Canvas = new Bitmap(Width, Height))
            using (Graphics Graphics = Graphics.FromImage(Canvas))
            {
                Graphics.Clear(ToColor(Background));
                Draw(Graphics, Image, new Rectangle(1, 1, Width - 2, Height - 2));
                using (Pen Pen = new Pen(ToColor(Border))) Graphics.DrawRectangle(Pen, 0, 0, Width - 1, Height - 1);
                Save(Canvas, Target);
            }
        }

        /// <summary>Draws Image into Area, scaled down to fit it and centred.</summary>
        static void Draw(Graphics Graphics, Image Image, Rectangle Area)
        {
            double Scale = Math.Min(1d, Math.Min((double)Area.Width / Image.Width, (double)Area.Height / Image.Height));
            int Width = Math.Max(1, (int)(Image.Width * Scale)), Height = Math.Max(1, (int)(Image.Height * Scale));
            Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            Graphics.DrawImage(Image, Area.X + (Area.Width - Width) / 2, Area.Y + (Area.Height - Height) / 2, Width, Height);
        }

        /// <summary>The Sources in a grid of Columns, each fitted into a Width x Height cell, Padding apart, on Background.</summary>
        public static void MontageImage(string[] Sources, int Width, int Height, int Columns, int Padding, string Background, string Border, string Target)
        {
            int Rows = Math.Max(1, (Sources.Length + Columns - 1) / Columns);
            using (Bitmap Canvas = new Bitmap(Columns * (Width + Padding) + Padding, Rows * (Height + Padding) + Padding))
            using (Graphics Graphics = Graphics.FromImage(Canvas))
            using (Pen Pen = new Pen(ToColor(Border)))
            {
                Graphics.Clear(ToColor(Background));
                for (int i = 0; i < Sources.Length; i++)
                {
                    Rectangle Cell = new Rectangle(Padding + i % Columns * (Width + Padding), Padding + i / Columns * (Height + Padding), Width, Height);
                    if (File.Exists(CFile.Local(Sources[i])))
                    {
                        using (Image Image = Open(Sources[i])) Draw(Graphics, Image, Cell);
                    }
                    Graphics.DrawRectangle(Pen, Cell);
                }
                Save(Canvas, Target);
            }
        }

        /// <summary>Turns Source a quarter to the Left or Right.</summary>
        public static void RotateImage(string Source, RotateMode Mode, string Target)
        {
            using (Image Image = Open(Source))
            {
                Image.RotateFlip(Mode == RotateMode.Left ? RotateFlipType.Rotate270FlipNone : RotateFlipType.Rotate90FlipNone);
                Save(Image, Target);
            }
        }
    }

    /// <summary>An image's size, resolution and the EXIF fields the upload reads, from its property items.</summary>
    public class CImageExif : IDisposable
    {
        public enum Orientations { Unknown, TopLeft, TopRight, BottomRight, BottomLeft, LeftTop, RightTop, RightBottom, LeftBottom }
        public enum ExposurePrograms { Unknown, Manual, Normal, AperturePriority, ShutterPriority, Creative, Action, Portrait, Landscape }
        public enum ExposureMeteringModes { Unknown, Average, CenterWeightedAverage, Spot, MultiSpot, MultiSegment, Partial }
        public enum FlashModes { Unknown = -1, NotFired = 0, Fired = 1 }
        public enum LightSources { Unknown, Daylight, Fluorescent, Tungsten, Flash }

        readonly Image Image;

        public CImageExif(string FileName)
        {
            Image = Image.FromFile(CFile.Local(FileName));
            Width = Image.Width;
            Height = Image.Height;
            ResolutionX = Image.HorizontalResolution;
            ResolutionY = Image.VerticalResolution;
            Orientation = (Orientations)Number(0x0112, 0);
            EquipmentMaker = Text(0x010F);
            EquipmentModel = Text(0x0110);
            DateTime Original;
            DateTimeOriginal = DateTime.TryParseExact(Text(0x9003), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out Original) ? Original : DateTime.MinValue;
            ExposureTime = Number(0x829A, 0);
            ExposureProgram = (ExposurePrograms)Number(0x8822, 0);
            ExposureMeteringMode = (ExposureMeteringModes)Number(0x9207, 0);
            Aperture = Number(0x829D, 0);
            SubjectDistance = Number(0x9206, 0);
            FocalLength = Number(0x920A, 0);
            FlashMode = (FlashModes)Number(0x9209, -1);
            LightSource = (LightSources)Number(0x9208, 0);
            ISO = (int)Number(0x8827, 0);
        }

        PropertyItem Item(int Id)
        {
            return Array.IndexOf(Image.PropertyIdList, Id) < 0 ? null : Image.GetPropertyItem(Id);
        }

        string Text(int Id)
        {
            PropertyItem Property = Item(Id);
            return Property == null || Property.Type != 2 ? string.Empty : Encoding.ASCII.GetString(Property.Value).TrimEnd('\0', ' ');
        }

        /// <summary>A short, long or (signed) rational property as a number; Default where the image has none.</summary>
        double Number(int Id, double Default)
        {
            PropertyItem Property = Item(Id);
            if (Property == null) return Default;
            switch (Property.Type)
            {
                case 3: return BitConverter.ToUInt16(Property.Value, 0);
                case 4: return BitConverter.ToUInt32(Property.Value, 0);
                case 5: return BitConverter.ToUInt32(Property.Value, 4) == 0 ? 0 : (double)BitConverter.ToUInt32(Property.Value, 0) / BitConverter.ToUInt32(Property.Value, 4);
                case 10: return BitConverter.ToInt32(Property.Value, 4) == 0 ? 0 : (double)BitConverter.ToInt32(Property.Value, 0) / BitConverter.ToInt32(Property.Value, 4);
                default: return Default;
            }
        }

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

        public void Dispose()
        {
            Image.Dispose();
        }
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

        /// <summary>Runs Debian's Program (ffmpeg, ffprobe, catdoc) and gives what it wrote on Standard (else on its error output).</summary>
        static string Run(string Program, bool Standard, params object[] Arguments)
        {
            StringBuilder Line = new StringBuilder();
            foreach (object Argument in Arguments)
            {
                Line.Append(Line.Length == 0 ? "\"" : " \"").Append(Convert.ToString(Argument, CultureInfo.InvariantCulture).Replace("\"", "\\\"")).Append('"');
            }
            ProcessStartInfo Start = new ProcessStartInfo(Program, Line.ToString())
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8
            };
            try
            {
                using (Process Process = Process.Start(Start))
                {
                    System.Threading.Tasks.Task<string> Error = Process.StandardError.ReadToEndAsync();
                    string Output = Process.StandardOutput.ReadToEnd();
                    Process.WaitForExit();
                    return Standard ? Output : Error.Result;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>Duration seconds of Source by ffmpeg into Target (FLV, Width wide), from Position seconds in.</summary>
        public static void FFMpegFlv(string Source, string Program, int Position, int Duration, int Width, string Arguments, string Target)
        {
            CFile.CreatePath(Target);
            Run("ffmpeg", false, "-y", "-v", "error", "-ss", Position, "-t", Duration, "-i", CFile.Local(Source), "-vf", "scale=" + Width + ":-2", "-ar", "44100", "-f", "flv", CFile.Local(Target));
        }

        /// <summary>The frame at Position seconds of Source as a JPEG at Target; Output is ffmpeg's report.</summary>
        public static void FFMpegImage(string Source, string Program, int Position, string Target, out string Output)
        {
            CFile.CreatePath(Target);
            Output = Run("ffmpeg", false, "-y", "-v", "error", "-ss", Position, "-i", CFile.Local(Source), "-frames:v", "1", "-f", "image2", "-c:v", "mjpeg", CFile.Local(Target));
        }

        /// <summary>Width, Height and Duration ("hh:mm:ss") of Source by ffprobe; Output is its report.</summary>
        public static void FFMpegProperties(string Source, string Program, ref FilePropertiesInfo Info, out string Output)
        {
            Output = Run("ffprobe", true, "-v", "error", "-show_entries", "format=duration:stream=width,height", "-of", "default=noprint_wrappers=1", CFile.Local(Source));
            foreach (string Line in Output.Split('\n'))
            {
                string[] Pair = Line.Trim().Split(new char[] { '=' }, 2);
                if (Pair.Length < 2) continue;
                double Value;
                if (!double.TryParse(Pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out Value)) continue;
                switch (Pair[0])
                {
                    case "width": if (Info.Width == 0) Info.Width = (int)Value; break;
                    case "height": if (Info.Height == 0) Info.Height = (int)Value; break;
                    case "duration": Info.Duration = TimeSpan.FromSeconds(Math.Floor(Value)).ToString(@"hh\:mm\:ss"); break;
                }
            }
        }

        /// <summary>Duration seconds of Source into Target as FLV, by ffmpeg in Mencoder's place.</summary>
        public static void MencoderFlv(string Source, string Program, int Position, int Duration, int Width, string Arguments, string Target)
        {
            FFMpegFlv(Source, Program, Position, Duration, Width, Arguments, Target);
        }

        /// <summary>Duration seconds of Source into Target as AVI, by ffmpeg in Mencoder's place.</summary>
        public static void MencoderAvi(string Source, string Program, int Position, int Duration, string Arguments, string Target)
        {
            CFile.CreatePath(Target);
            Run("ffmpeg", false, "-y", "-v", "error", "-ss", Position, "-t", Duration, "-i", CFile.Local(Source), "-f", "avi", CFile.Local(Target));
        }

        /// <summary>The tags of an audio or video file (title, artist, album, …) and its duration, by ffprobe.</summary>
        public static void GetProperties(string Source, ref FilePropertiesInfo Info)
        {
            string Output = Run("ffprobe", true, "-v", "error", "-show_entries", "format=duration:format_tags", "-of", "default=noprint_wrappers=1", CFile.Local(Source));
            foreach (string Line in Output.Split('\n'))
            {
                string[] Pair = Line.Trim().Split(new char[] { '=' }, 2);
                if (Pair.Length < 2) continue;
                switch (Pair[0].ToLower())
                {
                    case "tag:title": Info.Title = Pair[1]; break;
                    case "tag:artist": Info.Artist = Pair[1]; break;
                    case "tag:album": Info.Album = Pair[1]; break;
                    case "tag:date": Info.Year = Pair[1]; break;
                    case "tag:genre": Info.Category = Pair[1]; break;
                    case "tag:comment": Info.Comments = Pair[1]; break;
                    case "tag:track": Info.Number = Pair[1]; break;
                    case "tag:composer": Info.Author = Pair[1]; break;
                    case "tag:copyright": Info.Copyright = Pair[1]; break;
                }
            }
            if (string.IsNullOrEmpty(Info.Duration))
            {
                string Report;
                FFMpegProperties(Source, null, ref Info, out Report);
            }
        }

        // The Windows shell's work: plain stand-ins that write nothing and leave the fields empty.
        public static void PhotoShopImage(string Source, string Target) { }
        public static void PhotoShopProperties(string Source, ref FilePropertiesInfo Info) { }
        public static void FlashImage(string Source, string Target) { }
        public static void FlashProperties(string Source, ref FilePropertiesInfo Info) { }
        public static void IconThumb(string Source, string Target) { }
        public static void IconProperties(string Source, ref FilePropertiesInfo Info) { }
        public static void ApplicationIcon(string Source, string Target) { }
        public static void ApplicationProperties(string Source, ref FilePropertiesInfo Info) { }

        /// <summary>The shell's type icon, as a blank placeholder JPEG: 32 x 32 where Large, else 16 x 16.</summary>
        public static void ExtensionIcon(string Source, bool Large, string Target)
        {
            using (Bitmap Icon = new Bitmap(Large ? 32 : 16, Large ? 32 : 16))
            using (Graphics Graphics = Graphics.FromImage(Icon))
            {
                Graphics.Clear(Color.White);
                CImage.Save(Icon, Target);
            }
        }

        /// <summary>A document's plain text: text formats as they are, DOC through catdoc, else "".</summary>
        public static string DocumentSummary(string Source)
        {
            switch (Path.GetExtension(Source).ToUpper())
            {
                case ".TXT": case ".HTM": case ".HTML": case ".RTF": case ".MHT": return CFile.GetFileText(Source);
                case ".DOC": return Run("catdoc", true, "-d", "utf-8", CFile.Local(Source));
                default: return string.Empty;
            }
        }
    }
}

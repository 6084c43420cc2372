// Stand-in for the maker's Chukeh library (not to be had): XML settings and file helpers.
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace Chukeh.IO
{
    public class CXml
    {
        readonly string FileName;
        readonly XmlDocument Document = new XmlDocument();

        public CXml(string FileName)
        {
            this.FileName = FileName;
            Document.Load(FileName);
        }

        public string GetNodeAttributeValue(string XPath, string Attribute)
        {
            XmlElement Node = Document.SelectSingleNode(XPath) as XmlElement;
            return Node == null ? string.Empty : Node.GetAttribute(Attribute);
        }

        public void SetNodeAttributeValue(string XPath, string Attribute, string Value)
        {
            XmlElement Node = Document.SelectSingleNode(XPath) as XmlElement;
            if (Node == null) return;
            Node.SetAttribute(Attribute, Value);
            Document.Save(FileName);
        }
    }

    public class CFile
    {
        /// <summary>A relative path ("~/…" or "~…") below the site root.</summary>
        public static string GetPhysicalPath(string Url)
        {
            return Current.PhysicalPath + Url.TrimStart('~', '/', '\\');
        }

        /// <summary>Path joined to Root.</summary>
        public static string GetPhysicalPath(string Root, string Path)
        {
            Root = Base.ToString(Root);
            Path = Base.ToString(Path).TrimStart('/', '\\');
            return Root.EndsWith("/") || Root.EndsWith("\\") || Root == string.Empty ? Root + Path : Root + "\\" + Path;
        }

        public static string GetGuidFileName(string Extension)
        {
            return Guid.NewGuid().ToString("N") + Extension;
        }

        internal static void CreatePath(string FileName)
        {
            string Folder = Path.GetDirectoryName(Local(FileName));
            if (!string.IsNullOrEmpty(Folder)) Directory.CreateDirectory(Folder);
        }

        internal static string Local(string FileName)
        {
            return Path.DirectorySeparatorChar == '/' ? FileName.Replace('\\', '/') : FileName;
        }

        public static string GetFileText(string FileName)
        {
            return File.Exists(Local(FileName)) ? File.ReadAllText(Local(FileName), Encoding.UTF8) : string.Empty;
        }

        public static void SetFileText(string FileName, bool Append, string Text)
        {
            CreatePath(FileName);
            if (Append) File.AppendAllText(Local(FileName), Text, Encoding.UTF8);
            else File.WriteAllText(Local(FileName), Text, Encoding.UTF8);
        }

        public static CResult FileDelete(string FileName)
        {
            if (!File.Exists(Local(FileName))) return new CResult(1, "文件不存在");
            File.Delete(Local(FileName));
            return new CResult(0, "删除文件成功");
        }

        public static CResult FileMoveTo(string Source, string Target, bool Cover)
        {
            if (!File.Exists(Local(Source))) return new CResult(1, "文件不存在");
            if (File.Exists(Local(Target)))
            {
                if (!Cover) return new CResult(2, "文件已经存在");
                File.Delete(Local(Target));
            }
            CreatePath(Target);
            File.Move(Local(Source), Local(Target));
            return new CResult(0, "移动文件成功");
        }

        public static CResult FileCopyTo(string Source, string Target, bool Cover)
        {
            if (!File.Exists(Local(Source))) return new CResult(1, "文件不存在");
            if (File.Exists(Local(Target)) && !Cover) return new CResult(2, "文件已经存在");
            CreatePath(Target);
            File.Copy(Local(Source), Local(Target), true);
            return new CResult(0, "复制文件成功");
        }

        /// <summary>0 full control, 1 no writing, 2 no creating folders, 3 no access.</summary>
        public static CResult PathState(string Folder)
        {
            string Local = CFile.Local(Folder);
            if (!Directory.Exists(Local)) return new CResult(3, "无访问权限");
            try
            {
                string Test = Path.Combine(Local, GetGuidFileName(".tmp"));
                File.WriteAllText(Test, string.Empty);
                File.Delete(Test);
            }
            catch (Exception)
            {
                return new CResult(1, "无文件写入权限");
            }
            try
            {
                Directory.Delete(Directory.CreateDirectory(Path.Combine(Local, GetGuidFileName(""))).FullName);
            }
            catch (Exception)
            {
                return new CResult(2, "无创建文件夹权限");
            }
            return new CResult(0, "拥有完全控制权限");
        }
    }
}

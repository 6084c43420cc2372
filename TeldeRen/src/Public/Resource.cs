/*
 * Static helpers that read storage, folder and resource data through ShortSql and return CTable
 * results or a path string. GetTreePath follows a folder's parent chain with Folder.Detail to
 * build a root-first list of storage/folder pairs. Resources turns pipe-separated id and type
 * lists into one query. The remaining methods pick a stored procedure and pass the caller's owner,
 * paging and order values through.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using Chukeh;
using Chukeh.Data;

namespace TeldeRen.Public
{
    public class Resource
    {
        public static string GetTreePath(int StorageId, int FolderId)
        {
            string nodes = string.Empty;

            if (FolderId > 0)
            {
                // Each step puts the current folder in front, so the list runs from root to leaf;
                // for storage 1, folder 7 whose parent is 3 (parent 0) gives
                // "[{StorageId:1,FolderId:0},{StorageId:1,FolderId:3},{StorageId:1,FolderId:7}]".
                // The walk ends once ParentId reads 0 or less.
                while (FolderId > 0)
                {
                    nodes = ",{StorageId:" + StorageId + ",FolderId:" + FolderId + "}" + nodes;
                    CHash hash = Folder.Detail(FolderId);
                    FolderId = hash.GetInt("ParentId");
                }
            }

            // The storage root entry with FolderId 0 always comes first, even when FolderId starts
            // at zero or below.
            return "[{StorageId:" + StorageId + ",FolderId:0}" + nodes + "]";
        }

        public static CTable Resources(string ResourceIds, string ResourceTypes)
        {
            string[] Ids = Base.ToString(ResourceIds).Split(Convert.ToChar("|"));
            string[] Types = Base.ToString(ResourceTypes).Split(Convert.ToChar("|"));

            if (!Base.IsNull(ResourceIds) && Ids.Length > 0)
            {
                // ResourceId<0 matches no row by itself, so each valid pair adds an OR clause;
                // with no valid pair the query returns no rows.
                string Where = "Select * From VR_RESOURCE Where ResourceId<0 ";

                for (int i = 0; i < Ids.Length; i++)
                {
                    int id, type;
                    // Ids and types pair up by position; an id without a type at that position, or
                    // a value that isn't an integer, is skipped, so "5|9" with "1" keeps only
                    // (5,1).
                    if (i >= Types.Length || !int.TryParse(Ids[i], out id) || !int.TryParse(Types[i], out type))
                    {
                        continue;
                    }

                    Where += " Or (ResourceId=" + id + " And ResourceType=" + type + ") ";
                }

                return ShortSql.List(Where + " Order By Name Asc");
            }

            // A null or empty ResourceIds runs the same query that matches no row.
            return ShortSql.List("Select * From VR_RESOURCE Where ResourceId<0");
        }

        /// <summary>
        /// Directory Library
        /// </summary>
        public static CTable GetTreeItems(int StorageId, int FolderId, int OwnerId, int HasWrite, int HasCreate)
        {
            // If either id is positive, folder contents are listed; if both are zero or less, the
            // owner's storages are listed.
            if (StorageId > 0 || FolderId > 0)
            {
                return ShortSql.List("EXEC ET_FOLDER_LIST " + OwnerId + "," + StorageId + "," + FolderId + "," + HasWrite + "," + HasCreate);
            }
            else
            {
                return ShortSql.List("EXEC ET_STORAGE_LIST " + OwnerId + "," + HasWrite + "," + HasCreate);
            }
        }

        /// <summary>
        /// LIST LIBRARY
        /// </summary>
        public static CTable GetListItems(int StorageId, int FolderId, int OwnerId, string Order, int PageId, int PageSize)
        {
            // PageId and PageSize go both to ShortSql.List and as named procedure parameters.
            return ShortSql.List("ET_RESOURCE_LIST", PageId, PageSize,
                "OwnerId", OwnerId,
                "StorageId", StorageId,
                "ParentId", FolderId,
                "Order", Order,
                "PageId", PageId,
                "PageSize", PageSize
            );
        }

        /// <summary>
        /// 搜索资源
        /// </summary>
        public static CTable GetListItems(int OwnerId, string Keyword, string Extensions, int SubmitId, string SubmitPath, string Path, string SubmitStart, string SubmitEnd, string UpdateStart, string UpdateEnd, int ResourceType, string Order, int PageId, int PageSize)
        {
            // Spaces and commas in Keyword both become %, so "a b,c" is sent as "a%b%c"; Keyword
            // must not be null.
            return ShortSql.List("ET_RESOURCE_SEARCH", PageId, PageSize, "Keyword", Keyword.Replace(" ", ",").Replace(",", "%"), "Extensions", Extensions, "OwnerId", OwnerId, "SubmitId", SubmitId, "SubmitPath", SubmitPath, "Path", Path, "SubmitStart", SubmitStart, "SubmitEnd", SubmitEnd, "UpdateStart", UpdateStart, "UpdateEnd", UpdateEnd, "ResourceType", ResourceType, "Order", Order, "PageId", PageId, "PageSize", PageSize);
        }
    }
}

// Stand-in for the maker's Chukeh library (not to be had): an outcome, 0 for success.
using System.Web;

namespace Chukeh
{
    public class CResult
    {
        const string SESSIONKEY = "Chukeh_CResult";

        public int Result;
        public string Message;

        public CResult(int Result, string Message)
        {
            this.Result = Result;
            this.Message = Message;
        }

        /// <summary>Keeps the result in the session for the next page.</summary>
        public static void CurrentResult(CResult Result)
        {
            HttpContext.Current.Session[SESSIONKEY] = Result;
        }

        /// <summary>Returns the kept result (else one of the given values); Clear removes it.</summary>
        public static CResult CurrentResult(int Result, string Message, bool Clear)
        {
            CResult Kept = HttpContext.Current == null || HttpContext.Current.Session == null ? null : HttpContext.Current.Session[SESSIONKEY] as CResult;
            if (Clear && Kept != null) HttpContext.Current.Session.Remove(SESSIONKEY);
            return Kept ?? new CResult(Result, Message);
        }
    }
}

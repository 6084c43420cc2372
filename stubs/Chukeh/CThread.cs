// Stand-in for the maker's Chukeh library (not to be had): a static method run on a background thread.
// Only the members the project calls stand here; their work comes with the batch operations issue.
using System;
using System.Web;
using System.Web.SessionState;

namespace Chukeh
{
    public class CThread
    {
        public object Argument;
        public HttpContext Contexts;
        public HttpSessionState Sessions;
    }
}

// Stand-in for the maker's Chukeh library (not to be had). The project imports Chukeh.Plus but calls
// nothing of it; this keeps the namespace.
namespace Chukeh.Plus
{
    static class PlusNamespace
    {
    }
}

/*
 * Declares an empty Default class in the Personal namespace.
 */
namespace TeldeRen.Personal
{
    using Chukeh;
    using Chukeh.Data;
    using Chukeh.Plus;
    using Chukeh.Security;
    using TeldeRen.Manage;

    public class Default
    {
    }
}

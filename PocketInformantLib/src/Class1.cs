/*
 * Declares an empty public class with no members or behavior.
 */
using System.Resources;
using System.Web;

namespace PocketInformantLib
{
    public class Class1
    {
    }
}

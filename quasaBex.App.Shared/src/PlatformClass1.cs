/*
 * Public class whose only member is an empty parameterless constructor.
 */
namespace quasaBex.App.Shared
{
    public class PlatformClass1
    {
        public PlatformClass1()
        {

        }
    }
}

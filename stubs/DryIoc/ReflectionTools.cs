// Stand-in for DryIoc's reflection helpers, handing on to System.Reflection.
using System.Reflection;

namespace DryIoc;

public static class ReflectionTools
{
    /// <summary>The assembly that defines the type.</summary>
    public static Assembly GetAssembly(this Type type) => type.Assembly;
}

/*
 * Names the app's modules; generic is 0 and embroidery is 3.
 */
namespace quasaBex.App.Shared.Models
{
    public enum AppModule
    {
        generic,
        crafting,
        quilting,
        embroidery
    }
}

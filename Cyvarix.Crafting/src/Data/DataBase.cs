namespace Cyvarix.Crafting.Data;

public class DataBase
{
    static DataBase _instance;

    /// <summary>
    /// Created on the first call; every later call returns that same instance.
    /// </summary>
    public static DataBase Instance() => _instance ??= new DataBase();
}

/// <summary>
/// Values of "random_generation_vars" by name, such as difficulty_normal.
/// </summary>
public class RandomGenerationAssistant {

    #region Singleton
    /// <summary>
    /// The constructor also sets mgr, so a later new RandomGenerationAssistant() replaces what getI
    /// returns.
    /// </summary>
    private static RandomGenerationAssistant mgr = new RandomGenerationAssistant();
    public static RandomGenerationAssistant getI
    {
        get
        {
            return mgr;
        }
    }

    public RandomGenerationAssistant()
    {
        mgr = this;
    }
    #endregion

    public string getRandomGenerationVar(string varName_in)
    {
        // The value comes back as the stored string, and callers parse it. A row without a "value"
        // key gives an empty string.
        return DbManager.instance.getDataFromTable("random_generation_vars", "name", varName_in).getDataValue("value");
    }
}

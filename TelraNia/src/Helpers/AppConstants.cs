namespace TelraNia.Helpers
{
    /// <summary>
    /// Imported with using static by PushPrimerView; it holds no members that any code reads.
    /// </summary>
    public static class AppConstants
    {
    }
}

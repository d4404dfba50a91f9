namespace TelraNia.XUnitTest
{
    public static partial class TemporaryXamarinFormsUnitTestSample
    {
    }
}

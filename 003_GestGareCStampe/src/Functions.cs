namespace GestGareC_Controller
{
    // Targets of "using static GestGareC_Controller.Functions" (Form1.FinalResultsMX8MED.cs) and
    // "using static GestGareC_Controller.Form1" (Form1.TimeTableEOrdineDiTiroMED.cs); those pieces call no member of them.
    internal static class Functions
    {
    }

    internal static class Form1
    {
    }
}

namespace GestGareC_Controller
{
    // Targets of "using static GestGareC_Controller.Functions" (Form1.31.cs) and
    // "using static GestGareC_Controller.Form1" (Form1.37.cs); those pieces call no member of them.
    internal static class Functions
    {
    }

    internal static class Form1
    {
    }
}

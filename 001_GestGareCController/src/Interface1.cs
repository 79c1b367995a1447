using System;

namespace GestGareC_Controller
{
    // Le pagine ricevono il controller condiviso
    public interface Interface1
    {
        void SetController(UserController controller);
    }

    public class BaseEventArgs : EventArgs
    {
    }
}

namespace GestGareC_Controller
{
    // destinazioni di "using static" nei file delle viste
    public static class Models { }
    public static class DataController { }
}

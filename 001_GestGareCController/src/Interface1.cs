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

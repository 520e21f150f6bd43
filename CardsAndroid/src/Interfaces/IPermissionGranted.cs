using System;

namespace CardsAndroid.Interfaces
{
    /// <summary>
    /// A screen that can ask for the contact permissions and run an action once they are granted.
    /// </summary>
    public interface IPermissionGranted
    {
        Action OnPermissionGranted { get; set; }

        bool IsNeedRequestContactPermission(Action<Action> showPopUp);
    }
}

using System.Runtime.InteropServices;


namespace SelnoTia
{
    // The delegate of the event that SelnoTia raises when a delivery is done
    public delegate void MyEventHandler();

    // The COM event interface (dispatch) that the host's WithEvents variable receives
    [ComVisible(true)]
    [Guid("9EB65695-8B63-4CE0-A818-615CDE995F4C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMyEvents
        {
        [DispId(1)]
        void OnSendMailCompleted();
        }
}

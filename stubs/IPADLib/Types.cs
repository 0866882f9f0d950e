// Stand-in for the MagTek IPAD PIN pad and its IPADLib library: the types that IPADSim1.cs uses (see README.md).
using System;

namespace IPADLib
{
    public enum DeviceState { DEV_STATE_IDLE, DEV_STATE_SESSION, DEV_STATE_WAIT_FOR_CARD, DEV_STATE_WAIT_FOR_PIN, DEV_STATE_WAIT_FOR_SELECTION, DEV_STATE_DISPLAYING_MSG, DEV_STATE_MANUALENTRY }
    public enum IPADStatus { STATUS_OK, STATUS_CANCELLED, STATUS_TIMEOUT, STATUS_NOPINKEY }
    public enum CardStatus { CARD_OK, CARD_BAD_READ }
    public enum CardType { Other, Financial, AAMVA }
    public enum FunctionKey { F1, F2 }
    public enum ResponseMsg { MSG_CREDITDEBIT, MSG_AMOUNTOK }
    public enum KeyMask { CANCEL_OK, CANCEL_CREDIT_DEBIT }
    public enum Buzzer { NONE, ONE_SHORT, TWO_LONGS }
    public enum PinMsg { PIN_ENTRY, PIN_ENTRY_AMOUNT, PIN_ENTRY_RETRY }
    public enum CardMsg { MSG_SWIPE_CARD, MSG_SWIPECARD_INSERTCHIP, MSG_BAD_SWIPE }
    public enum DisplayMsg { MSG_PROCESSING, MSG_APPROVED, MSG_DECLINED, MSG_THANKYOU, MSG_INVALID_PIN, MSG_NOPINKEY, MSG_CANCEL }
    public enum AmountType { AMT_VISA }

    public class IPADException : Exception
    {
        public IPADException(string message, Exception inner) : base(message, inner) { }
    }

    public class CardData
    {
        public byte[] Track1, Track2, Track3, EncTrack1, EncTrack2, EncTrack3, EncMP, KSN;
        public CardType CardType;
    }

    public class DeviceMonitorEventArgs : EventArgs { public string device; }
    public class DeviceStateChangeEventArgs : EventArgs { public DeviceState NewState; public int DeviceSts, SessionSts; }
    public class DisplayCompleteEventArgs : EventArgs { }
    public class CardRequestCompleteEventArgs : EventArgs { public IPADStatus OpStatus; public CardStatus CardStatus; public CardData card; }
    public class PINRequestCompleteEventArgs : EventArgs { public IPADStatus OpStatus; public byte[] KSN, EPB; }
    public class GetKeyCompleteEventArgs : EventArgs { public IPADStatus OpStatus; public FunctionKey key; }
    public class SignatureCaptureCompleteEventArgs : EventArgs { public IPADStatus OpStatus; public byte[] buffer; }

    public delegate void DeviceAttachedEventHandler(object sender, DeviceMonitorEventArgs e);
    public delegate void DeviceRemovedEventHandler(object sender, DeviceMonitorEventArgs e);
    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangeEventArgs e);
    public delegate void DisplayCompleteEventHandler(object sender, DisplayCompleteEventArgs e);
    public delegate void CardRequestCompleteEventHandler(object sender, CardRequestCompleteEventArgs e);
    public delegate void PINRequestCompleteEventHandler(object sender, PINRequestCompleteEventArgs e);
    public delegate void GetKeyCompleteEventHandler(object sender, GetKeyCompleteEventArgs e);
    public delegate void SignatureCaptureEventHandler(object sender, SignatureCaptureCompleteEventArgs e);
}

// Stand-in for the MagTek IPAD SDK (IPADLib): the card-read result types and the pad's prompt and
// beep codes, as the MagTek IPad driver and MagtekIPadControl use them.
using System;

namespace IPADLib
{
    /// <summary>Outcome of a command sent to the pad; 0 is success.</summary>
    public enum OpStatus : byte
    {
        OK = 0x00,
        Failed = 0x01,
        NotOpen = 0x02,
    }

    /// <summary>Outcome of one card request.</summary>
    public enum CardStatus
    {
        OK,
        BadRead,
        Timeout,
        Cancelled,
    }

    /// <summary>Prompt the pad shows while waiting for a card.</summary>
    public enum CardMsg
    {
        SWIPECARD,
        TRACKSLOAD,
    }

    /// <summary>Beep the pad gives with the prompt.</summary>
    public enum Buzzer
    {
        NOBEEP,
        ONESHORTBEEP,
        INVALIDBEEP,
    }

    /// <summary>The tracks read from a swiped card, as raw ASCII bytes.</summary>
    public class CardData
    {
        public byte[] Track1 { get; set; } = new byte[0];
        public byte[] Track2 { get; set; } = new byte[0];
        public byte[] Track3 { get; set; } = new byte[0];
    }

    public class CardRequestCompleteEventArgs : EventArgs
    {
        public CardRequestCompleteEventArgs(OpStatus opStatus, CardStatus cardStatus, CardData card)
        {
            OpStatus = opStatus;
            CardStatus = cardStatus;
            this.card = card;
        }

        public OpStatus OpStatus { get; }
        public CardStatus CardStatus { get; }
        public CardData card { get; }
    }

    public delegate void CardRequestCompleteEventHandler(object sender, CardRequestCompleteEventArgs e);
}

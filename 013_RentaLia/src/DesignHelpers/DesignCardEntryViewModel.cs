/*
 * Gives card entry and level-2 tax views a design-time data source. The constructor fills the tax
 * and card-entry models with display flags and sample values. It also turns a System.Drawing
 * bitmap resource into a frozen WPF BitmapImage for the card type image. Both commands are no-ops,
 * and Dispose releases nothing.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZalraVex.Interface;
using RentaLia.Interfaces;
using RentaLia.Interfaces.Models;
using GalaSoft.MvvmLight.CommandWpf;

namespace RentaLia.DesignHelpers
{
    public class DesignCardEntryViewModel : ICardEntryViewModel, ILevel2TaxViewModel
    {
        public Level2TaxModel TaxModel { get; private set; }

        public CardEntryModel CardEntryModel { get; private set; }

        public SavedPaymentsModel PaymentsModel { get; private set; }

        public ICommand VoiceAuthCheckedCommand { get; private set; }

        /// <summary>
        /// Unlike the other commands, this one has a public setter and is not assigned here, so it
        /// stays null unless a caller sets it.
        /// </summary>
        public ICommand MoveFocusCommand { get; set; }

        public ICommand CardEnteredCommand { get; private set; }


        public DesignCardEntryViewModel()
        {
            // Level-2 sections stay hidden while the customer code and order number fields show,
            // with a valid sample tax amount.
            TaxModel = new Level2TaxModel(null)
            {
                ShowLevel2 = false,
                ShowLevel2Advanced = false,
                TaxAmount = "2.00",
                TaxInvalid = false,
                ShowCustomerCode = true,
                ShowOrderNumber = true
            };
            var ms = new MemoryStream();
            // Encodes the drawing bitmap as BMP into memory, because WPF's BitmapImage cannot use
            // a System.Drawing image directly.
            Strings.discover77x49.Save(ms, ImageFormat.Bmp);
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // Save leaves the stream positioned at its end, so it must be rewound or the decoder
            // would read nothing.
            ms.Seek(0, SeekOrigin.Begin);
            bitmapImage.StreamSource = ms;
            // OnLoad makes EndInit decode the whole stream at once, so the image no longer needs
            // the stream afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            // Freezing makes the image read-only and usable from any thread.
            bitmapImage.Freeze();

            CardEntryModel = new CardEntryModel(null)
            {
                ShowCardName = true,
                ShowVoiceAuth = true,
                ShowAddress = true,
                ShowZip = true,
                ShowCvvCode = true,
                ShowExpirationDate = true,
                ShowCardNickname = false,
                CardTypeImage = bitmapImage
            };

            PaymentsModel = new SavedPaymentsModel(null);

            CardEnteredCommand = new RelayCommand(() =>
            {
                
            });
            VoiceAuthCheckedCommand = new RelayCommand(() =>
            {
                
            });
        }

        public void Dispose()
        {
        }
    }
}

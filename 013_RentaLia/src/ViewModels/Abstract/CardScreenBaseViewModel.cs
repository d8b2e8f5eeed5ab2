/*
 * Serves as a base for card screens: the constructor sets the cancel and redo button texts, and
 * each derived screen supplies TryProcessing.
 */
namespace RentaLia.ViewModels.Abstract
{
    using ZalraVex.Interface;
    using RentaLia.Interfaces;
    using RentaLia.Interfaces.Models;
    using JetBrains.Annotations;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Threading;

    [UsedImplicitly]
    public abstract class CardScreenBaseViewModel : BritetecScreenViewModel, ICardScreenBaseViewModel
    {
        protected CardScreenBaseViewModel(IEasyIntegrator easyIntegrator, TransactionModel transactionModel, Dispatcher dispatcher) : base(easyIntegrator, transactionModel, dispatcher)
        {
            CancelText = "CANCEL";
            RedoText = "REDO";
        }

        /// <summary>
        /// Being protected and abstract, it is reachable only from the class hierarchy.
        /// </summary>
        protected abstract void TryProcessing();
    }
}

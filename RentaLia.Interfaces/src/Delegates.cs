namespace RentaLia.Interfaces
{
    /// <summary>Raised by a view model to close the window that shows it.</summary>
    public delegate void CloseScreen(object sender);

    /// <summary>Raised by a view model to bring its window to the front.</summary>
    public delegate void ActivateWindow(object sender);

    /// <summary>Raised by a screen view model to move keyboard focus to the next field.</summary>
    public delegate void MoveNextFocus();

    /// <summary>Raised by a dialog once its window has loaded.</summary>
    public delegate void DialogLoaded(object sender);
}

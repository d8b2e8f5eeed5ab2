namespace RentaLia.Interfaces
{
    /// <summary>A view model asks its window to close.</summary>
    public delegate void CloseScreen(object sender);

    /// <summary>A view model asks its window to come to the front.</summary>
    public delegate void ActivateWindow(object sender);

    /// <summary>A dialog window has been loaded.</summary>
    public delegate void DialogLoaded(object sender);

    /// <summary>A screen view model asks its window to move keyboard focus to the next field.</summary>
    public delegate void MoveNextFocus();
}

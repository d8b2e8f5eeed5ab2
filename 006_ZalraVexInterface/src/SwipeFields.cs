namespace ZalraVex.Interface
{
    /// <summary>The fields of a card swipe a device read. The drivers only hold it; nothing in the tree reads its fields.</summary>
    public class SwipeFields
    {
    }
}

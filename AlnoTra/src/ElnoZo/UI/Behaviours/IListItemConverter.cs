namespace ElnoZo.UI.Behaviours
{
    /// <summary>
    /// The list item converter.
    /// </summary>
    public interface IListItemConverter
    {
        /// <summary>
        /// Converter using list output items.
        /// </summary>
        /// <param name="masterListItem">
        /// List output item.
        /// </param>
        /// <returns>
        /// The list item converted to an acceptable value for EF objects.
        /// </returns>
        object Convert(object masterListItem);

        /// <summary>
        /// Converter using acceptable EF objects.
        /// </summary>
        /// <param name="targetListItem">
        /// The acceptable EF object to be converted to a list output item.
        /// </param>
        /// <returns>
        /// The BackConverted list item.
        /// </returns>
        object ConvertBack(object targetListItem);
    }
}

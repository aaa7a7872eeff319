/*
 * Maps each edition value to its product name, and Beta and BetaScreen share one name.
 */
namespace GalteLio.Tools
{
    /// <summary>
    /// The editions the program comes in and their product names.
    /// </summary>
    public static class GeneralTools
    {
        public enum EnEdition
        {
            Experimenter,
            Beta,
            BetaScreen,
            Edu,
        }

        public static string GetExperimenterProductName(EnEdition edition)
        {
            switch (edition)
            {
                case EnEdition.Beta:
                case EnEdition.BetaScreen:
                    return "Beta Screen Experimenter";
                case EnEdition.Edu:
                    return "Multi Channel Experimenter Edu";
                // Experimenter lands here, and so does any number cast to EnEdition that names no
                // member, such as (EnEdition)9.
                default:
                    return "Multi Channel Experimenter";
            }
        }
    }
}

/*
 * Declares operations over ISquad, ISquadSession, ISquadSummary and ISquadSummaryEntry values.
 * These include listing every ISquad, adding one, returning one for a string, and listing sessions
 * and summaries for an int, plus several int-keyed actions.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ImageQueue
    {
        ISquad[] NavigateCondition();
        void UpdateOutline(int captionInstance);
        void AllocateSolution(ISquad captionInstance);
        ISquad RegisterPackage(string captionInstance);
        ISquadSession[] ExtractTemplate(int captionInstance);
        void CloneFile(ISquadSession captionInstance);
        void PrintAddin(int captionInstance);
        /// <summary>
        /// This overload of PrintAddin takes a string and an int, whereas the one above it takes
        /// only an int.
        /// </summary>
        void PrintAddin(string captionInstance, int uriPosition);
        void RegisterTextFile(ISquadSummary captionInstance);
        void CleanComponent(ISquadSummaryEntry captionInstance);
        void CloseDialog(int captionInstance);
        void EnableDirectory(int captionInstance);
        /// <summary>
        /// This overload adds a string and a second int to the plain int form above it.
        /// </summary>
        void EnableDirectory(int captionInstance, string uriPosition, int variableHeader);
        ISquadSummary[] IncreaseTextFile(int captionInstance);
        void InsertToolbar(string captionInstance);
    }
}

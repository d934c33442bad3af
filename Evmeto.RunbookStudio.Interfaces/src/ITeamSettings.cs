/*
 * Settings naming the active team profile and team repository.
 */
namespace Evmeto.RunbookStudio.Interfaces
{
    public interface ITeamSettings
    {
        string ActiveTeamProfile { get; set; }
        string ActiveTeamRepository { get; set; }
    }
}

namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// How far two branch tips have diverged, seen from the first branch: AheadBy commits only the
    /// first has, BehindBy commits only the second has. Both are 0 when nothing could be
    /// compared.
    /// </summary>
    public sealed class GitHistoryDivergence
    {
        public GitHistoryDivergence()
        {
        }

        public GitHistoryDivergence(int? aheadBy, int? behindBy)
        {
            AheadBy = aheadBy ?? 0;
            BehindBy = behindBy ?? 0;
        }

        public int AheadBy { get; }

        public int BehindBy { get; }
    }
}

/*
 * Repositions activity view models on a runbook canvas by rewriting their Position, or calling
 * MoveTo, from their current Position and Size. The Align methods pick one reference coordinate
 * for the whole selection (a minimum, maximum, average or one chosen activity) and move each
 * activity onto it along one axis. The Distribute methods sort by one axis and chain the
 * activities with a fixed gap. The AutoAlign overloads snap a link's child toward its parent when
 * the two are nearly lined up, and the runbook overload repeats that over every link. Every method
 * taking a collection does nothing when it holds fewer than two activities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using MoreLinq;

namespace Evmeto.RunbookStudio.Helpers
{
    internal static class ArrangementHelper
    {
        /// <summary>
        /// Anchor names, compared ordinally against a link's ParentActivityPoint in AutoAlign and
        /// against ChildActivityPoint in AlignChildren.
        /// </summary>
        private const string Left = "Left";
        public const string Right = "Right";
        public const string Top = "Top";
        public const string Bottom = "Bottom";

        // If activities on the same vertical (or horiz) center are within 75 pixels, auto-align
        private const double AutoAlignThreshold = 75;
        /// <summary>
        /// Gap in pixels that the Distribute methods leave between the far edge of one activity and
        /// the near edge of the next.
        /// </summary>
        public const double DistributeSpacing = 100;

        /// <summary>
        /// Moves every activity so its top edge matches the highest (smallest Y) top in the
        /// selection; X is kept.
        /// </summary>
        public static void AlignTop(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            // A single activity has nothing to align against, so it is left untouched.
            if (activities.Count < 2)
            {
                return;
            }

            double newY = activities.Min(x => x.Position.Y);
            activities.ForEach(x => x.Position = new Point(x.Position.X, newY));

        }
        /// <summary>
        /// Centers every activity vertically on the average of all vertical middles, so the
        /// reference line need not match any original activity.
        /// </summary>
        public static void AlignMiddle(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            if (activities.Count < 2)
            {
                return;
            }

            // Calc middle
            var verticalMiddle = activities.Average(x => x.Position.Y + x.Size.Height / 2);

            // Example: tops 0 and 100 with heights 40 and 60 give middles 20 and 130 and an
            // average of 75, so the new tops are 55 and 45.
            foreach (var activity in activities)
            {
                var currentPos = activity.Position;
                var currentSize = activity.Size;

                var newY = verticalMiddle - currentSize.Height / 2;

                activity.Position = new Point(currentPos.X, newY);
            }

        }

        /// <summary>
        /// Aligns bottom edges to the lowest bottom in the selection; each new top is that edge
        /// minus the activity's own height, so taller activities end up higher.
        /// </summary>
        public static void AlignBottom(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            if (activities.Count < 2)
            {
                return;
            }

            // Calc bottom
            var finalBottom = activities.Max(x => x.Position.Y + x.Size.Height);

            foreach (var activity in activities)
            {
                var currentSize = activity.Size;
                var newY = finalBottom - currentSize.Height;

                activity.Position = new Point(activity.Position.X, newY);
            }

        }

        /// <summary>
        /// Aligns left edges to the smallest X in the selection; Y is left unchanged.
        /// </summary>
        public static void AlignLeft(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            if (activities.Count < 2)
            {
                return;
            }

            // Calc left
            double finalLeft = activities.Min(x => x.Position.X);

            foreach (var activity in activities)
            {
                activity.Position = new Point(finalLeft, activity.Position.Y);
            }
        }

        /// <summary>
        /// Centers every activity horizontally on the center of one reference activity, the one
        /// MinItem picks by Y, rather than on an average.
        /// </summary>
        public static void AlignCenter(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            if (activities.Count < 2)
            {
                return;
            }

            var targetActivity = activities.MinItem(x => x.Position.Y);

            // Example: a reference at X=100 that is 200 wide has its center at 200, so an activity
            // 80 wide gets X=160.
            var targetCenterX = targetActivity.Position.X + targetActivity.Size.Width / 2;

            foreach (var activity in activities)
            {
                var newX = targetCenterX - activity.Size.Width / 2;

                activity.Position = new Point(newX, activity.Position.Y);
            }
        }

        /// <summary>
        /// Aligns right edges to the rightmost edge in the selection, computed as X plus width, and
        /// keeps each activity's width.
        /// </summary>
        public static void AlignRight(ICollection<IActivityViewModel> activities)
        {
            EnsureArg.IsNotNull(activities);

            if (activities.Count < 2)
            {
                return;
            }

            // Calc right most right
            var finalRight = activities.Max(x => x.Position.X + x.Size.Width);

            foreach (var activity in activities)
            {
                var currentSize = activity.Size;
                var newX = finalRight - currentSize.Width;

                activity.Position = new Point(newX, activity.Position.Y);
            }
        }

        /// <summary>
        /// Stacks activities top to bottom in their current Y order. The first keeps its place, and
        /// each later one starts DistributeSpacing below the bottom of the one placed before it.
        /// </summary>
        public static void DistributeVertically(ICollection<IActivityViewModel> activities)
        {
            Ensure.Any.IsNotNull(activities, nameof(activities));

            if (activities.Count < 2)
            {
                return;
            }

            // ToList sorts once, so First and Skip(1) work on the same order.
            var sortedList = activities.OrderBy(x => x.Position.Y).ToList();

            var firstActivity = sortedList.First();
            double newY = firstActivity.Position.Y + firstActivity.Size.Height + DistributeSpacing;

            // Example: a first activity at Y=0 that is 50 high puts the second at Y=150; if the
            // second is 40 high, the third goes to 150+40+100=290.
            foreach (var activity in sortedList.Skip(1))
            {
                activity.MoveTo(activity.Position.X, newY);

                newY += activity.Size.Height + DistributeSpacing;
            }
        }

        /// <summary>
        /// Same chaining as DistributeVertically, but left to right by current X, using widths
        /// instead of heights.
        /// </summary>
        public static void DistributeHorizontally(ICollection<IActivityViewModel> activities)
        {
            Ensure.Any.IsNotNull(activities, nameof(activities));

            if (activities.Count < 2)
            {
                return;
            }

            var sortedList = activities.OrderBy(x => x.Position.X).ToList();

            var firstActivity = sortedList.First();
            double newX = firstActivity.Position.X + firstActivity.Size.Width + DistributeSpacing;

            foreach (var activity in sortedList.Skip(1))
            {
                activity.MoveTo(newX, activity.Position.Y);

                newX += activity.Size.Width + DistributeSpacing;
            }

        }

        /// <summary>
        /// Re-snaps the activity against every link that touches it, incoming links first and then
        /// outgoing ones. Each link moves only its own child, so incoming links can move this
        /// activity and outgoing links can move its children.
        /// </summary>
        public static void AutoAlign(IActivityViewModel activity)
        {
            var allLinks = new List<IActivityLinkViewModel>();
            allLinks.AddRange(activity.GetIncomingLinks());

            // And outgoing links
            allLinks.AddRange(activity.GetOutoingLinks(null));

            foreach (var link in allLinks)
            {
                AutoAlign(link);
            }
        }

        /// <summary>
        /// Nudges the link's child, never the parent, toward the parent. The anchor the link leaves
        /// the parent from decides the axis: Left or Right snaps the child's top to the parent's
        /// top, and Top or Bottom centers the child horizontally on the parent, each only when the
        /// gap is under AutoAlignThreshold. Any other anchor leaves the coordinates unchanged.
        /// </summary>
        public static void AutoAlign(IActivityLinkViewModel link)
        {
            Ensure.Any.IsNotNull(link, nameof(link));

            var parent = link.GetParent();
            var child = link.GetChild();

            // A link with a missing end is skipped.
            if (parent == null || child == null)
            {
                return;
            }

            var newY = child.Position.Y;

            // If link points are horizontal, align vertically
            if ((Right.Equals(link.ParentActivityPoint, System.StringComparison.Ordinal) ||
                Left.Equals(link.ParentActivityPoint, System.StringComparison.Ordinal)))
            {
                // Compares top Y values, not middles, so activities of different heights end up
                // top-aligned.
                if (System.Math.Abs(parent.Position.Y - child.Position.Y) < AutoAlignThreshold)
                {
                    newY = parent.Position.Y;
                }
            }

            // Calculate new X
            var newX = child.Position.X;

            if ((Bottom.Equals(link.ParentActivityPoint, System.StringComparison.Ordinal) || Top.Equals(link.ParentActivityPoint, System.StringComparison.Ordinal)))
            {
                var parentCenter = GetHorizontalCenter(parent);
                var childCenter = GetHorizontalCenter(child);

                // Example: parent center 200, child at X=180 and 100 wide has center 230; the gap
                // of 30 is under 75, so the child moves to X=150.
                if (System.Math.Abs(parentCenter - childCenter) < AutoAlignThreshold)
                {
                    newX = parentCenter - child.Size.Width / 2;
                }
            }

            child.Position = new Point(newX, newY);
        }

        /// <summary>
        /// Collects the children linked from one parent anchor whose links enter them at the given
        /// child anchor, and aligns them on the edge that anchor names; an unknown anchor does
        /// nothing.
        /// </summary>
        private static void AlignChildren(IActivityViewModel parent, string parentActivityPoint, string childActivityPoint)
        {
            var outgoingLinks = parent.GetOutoingLinks(parentActivityPoint);

            if (Left.Equals(childActivityPoint))
            {
                AlignLeft(outgoingLinks.Where(x => Left.Equals(x.ChildActivityPoint)).Select(x => x.GetChild()).ToList());
            }
            else if (Top.Equals(childActivityPoint))
            {
                AlignTop(outgoingLinks.Where(x => Top.Equals(x.ChildActivityPoint)).Select(x => x.GetChild()).ToList());
            }
            else if (Right.Equals(childActivityPoint))
            {
                AlignRight(outgoingLinks.Where(x => Right.Equals(x.ChildActivityPoint)).Select(x => x.GetChild()).ToList());
            }
            else if (Bottom.Equals(childActivityPoint))
            {
                AlignBottom(outgoingLinks.Where(x => Bottom.Equals(x.ChildActivityPoint)).Select(x => x.GetChild()).ToList());
            }
        }

        public static void AutoAlign(IGraphicalRunbookViewModel runbook)
        {
            Ensure.Any.IsNotNull(runbook, nameof(runbook));

            // Align three times, to account for the fact that aligning the children of an activity
            // might require re-aligning their parents.
            for (int i = 0; i < 3; i++)
            {
                // Each pass walks runbook.Links in order, and a later link can move an activity
                // that an earlier link used as its parent.
                runbook.Links.ForEach(AutoAlign);
            }
        }
        /// <summary>
        /// Returns X plus half the width; AutoAlign uses it to compare parent and child centers.
        /// </summary>
        public static double GetHorizontalCenter(IActivityViewModel activity)
        {
            EnsureArg.IsNotNull(activity, nameof(activity));

            var size = activity.Size;

            return activity.Position.X + size.Width / 2;
        }

        /// <summary>
        /// Vertical counterpart of GetHorizontalCenter: Y plus half the height.
        /// </summary>
        public static double GetVerticalMiddle(IActivityViewModel activity)
        {
            EnsureArg.IsNotNull(activity, nameof(activity));

            var size = activity.Size;

            return activity.Position.Y + size.Height / 2;
        }
    }
}

/*
 * Reads and adjusts the anchor points of connections in a node diagram, where each connection end
 * is named by one of four side strings. The AdjustPointing methods move a connection's start or
 * end to the opposite side, but only when the CanStart and CanEnd checks find that side free of
 * conflicting connections on the node. Those checks and the incoming and outgoing queries all read
 * the diagram's visible connections, so hidden connections neither block a side nor appear in
 * results. The IsPointing methods and the position tests compare node bounding boxes separated by
 * a fixed gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Infragistics.Controls.Charts;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class XamDiagramExtensions
    {
        /// <summary>
        /// Named connection point for the left side of the diagram node
        /// </summary>
        private const string Left = "Left";
        /// <summary>
        /// Named connection point for the right side of the diagram node
        /// </summary>
        public const string Right = "Right";
        /// <summary>
        /// Named connection point for the top of the diagram node
        /// </summary>
        public const string Top = "Top";
        /// <summary>
        /// Named connection point for the bottom of the diagram node
        /// </summary>
        public const string Bottom = "Bottom";

        /// <summary>
        /// Gap, in the diagram's position units, that must separate two nodes before one counts as
        /// left of, right of, above or below the other; nodes closer than this on an axis count as
        /// neither on that axis.
        /// </summary>
        private const double ConnectionBuffer = 10;

        /// <summary>
        /// A start on Left moves to Right and an end on Right moves to Left, each only if that side
        /// is free. The two ends are handled independently, so one may move while the other stays,
        /// and ends on any other side are left alone.
        /// </summary>
        public static void AdjustPointingRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.StartsFromLeft() && connection.CanStartFromRight())
            {
                connection.StartNodeConnectionPointName = Right;
            }

            if (connection.EndsAtRight() && connection.CanEndAtLeft())
            {
                connection.EndNodeConnectionPointName = Left;
            }
        }

        /// <summary>
        /// Mirror of AdjustPointingRight: a Right start moves to Left and a Left end moves to Right
        /// when those sides are free.
        /// </summary>
        public static void AdjustPointingLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.StartsFromRight() && connection.CanStartFromLeft())
            {
                connection.StartNodeConnectionPointName = Left;
            }

            if (connection.EndsAtLeft() && connection.CanEndAtRight())
            {
                connection.EndNodeConnectionPointName = Right;
            }
        }

        /// <summary>
        /// Vertical counterpart: a Bottom start moves to Top and a Top end moves to Bottom, each
        /// subject to the same free-side check.
        /// </summary>
        public static void AdjustPointingUp(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.StartsFromBottom() && connection.CanStartFromTop())
            {
                connection.StartNodeConnectionPointName = Top;
            }

            if (connection.EndsAtTop() && connection.CanEndAtBottom())
            {
                connection.EndNodeConnectionPointName = Bottom;
            }
        }

        /// <summary>
        /// A Top start moves to Bottom and a Bottom end moves to Top, subject to the free-side
        /// checks.
        /// </summary>
        public static void AdjustPointingDown(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));

            if (connection.StartsFromTop() && connection.CanStartFromBottom())
            {
                connection.StartNodeConnectionPointName = Bottom;
            }

            if (connection.EndsAtBottom() && connection.CanEndAtTop())
            {
                connection.EndNodeConnectionPointName = Top;
            }
        }

        /// <summary>
        /// The eight Starts and Ends predicates compare the stored point name with a side constant
        /// by exact ordinal match, so a null, differently cased or unrecognised name makes them
        /// return false.
        /// </summary>
        public static bool StartsFromLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Left.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Right.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromTop(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Top.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool StartsFromBottom(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Bottom.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Left.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Right.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtTop(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Top.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        public static bool EndsAtBottom(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return Bottom.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal);
        }

        /// <summary>
        /// True when the start node lies wholly below the end node by more than the gap; a
        /// connection missing either node never counts as pointing in any direction.
        /// </summary>
        public static bool IsPointingUp(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }

            return connection.StartNode.IsBelow(connection.EndNode);
        }

        public static bool IsPointingDown(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }

            return connection.StartNode.IsAbove(connection.EndNode);
        }

        /// <summary>
        /// The horizontal tests use X and ActualWidth, and the vertical ones use Y and
        /// ActualHeight.
        /// </summary>
        public static bool IsPointingLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }

            return connection.StartNode.IsRightOf(connection.EndNode);
        }

        public static bool IsPointingRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            if (connection.EndNode == null || connection.StartNode == null)
            {
                return false;
            }

            return connection.StartNode.IsLeftOf(connection.EndNode);
        }

        /// <summary>
        /// Compares this node's right edge plus the gap with the other node's left edge. A node at
        /// X 0 with width 100 is left of a node at X 111 (110 &lt; 111) but not of one at X 110.
        /// </summary>
        public static bool IsLeftOf(this DiagramNode node, DiagramNode other)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));
            return node.Position.X + node.ActualWidth + ConnectionBuffer < other.Position.X;
        }

        /// <summary>
        /// Same test with the roles swapped, so IsRightOf(a, b) equals IsLeftOf(b, a).
        /// </summary>
        public static bool IsRightOf(this DiagramNode node, DiagramNode other)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));
            return other.Position.X + other.ActualWidth + ConnectionBuffer < node.Position.X;
        }

        /// <summary>
        /// A larger Y counts as lower: a node at Y 0 with height 40 is above one at Y 51 but not
        /// above one at Y 50.
        /// </summary>
        public static bool IsAbove(this DiagramNode node, DiagramNode other)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));
            return node.Position.Y + node.ActualHeight + ConnectionBuffer < other.Position.Y;
        }

        /// <summary>
        /// IsBelow(a, b) equals IsAbove(b, a).
        /// </summary>
        public static bool IsBelow(this DiagramNode node, DiagramNode other)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.Any.IsNotNull(other, nameof(other));
            return other.Position.Y + other.ActualHeight + ConnectionBuffer < node.Position.Y;
        }

        /// <summary>
        /// Returns the connections whose end node is this node, drawn from the visible connections
        /// of the node's own diagram. The query is lazy and reads the diagram again each time it is
        /// enumerated.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetIncomingConnections(this DiagramNode node)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            return node.Diagram.GetConnections().Where(x => x.EndNode == node);
        }

        /// <summary>
        /// Counterpart filtered on the start node.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetOutgoingConnections(this DiagramNode node)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            return node.Diagram.GetConnections().Where(x => x.StartNode == node);
        }

        /// <summary>
        /// Returns connections in both directions; a connection from a node to itself is returned
        /// once, because the filter makes a single pass.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetConnections(this XamDiagram diagram, DiagramNode node)
        {
            EnsureThat.Ensure.Any.IsNotNull(diagram, nameof(diagram));
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));

            return diagram.GetConnections().Where(connection => connection.StartNode == node || connection.EndNode == node);
        }

        /// <summary>
        /// Base query for every connection lookup here: it keeps only diagram items that are
        /// connections and currently Visible, so Collapsed or Hidden connections are ignored
        /// everywhere.
        /// </summary>
        public static IEnumerable<DiagramConnection> GetConnections(this XamDiagram diagram)
        {
            EnsureThat.Ensure.Any.IsNotNull(diagram, nameof(diagram));
            return diagram.Items.OfType<DiagramConnection>().Where(connection => connection.Visibility == System.Windows.Visibility.Visible);
        }

        /// <summary>
        /// The CanStart and CanEnd helpers forward the connection's start or end node to the
        /// node-level checks. A connection lacking that node is rejected by those checks' null
        /// guard.
        /// </summary>
        public static bool CanStartFromLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.StartNode.CanStartConnectionFrom(Left);
        }

        public static bool CanStartFromRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.StartNode.CanStartConnectionFrom(Right);
        }

        public static bool CanStartFromTop(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.StartNode.CanStartConnectionFrom(Top);
        }

        public static bool CanStartFromBottom(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.StartNode.CanStartConnectionFrom(Bottom);
        }

        public static bool CanEndAtLeft(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.EndNode.CanEndConnectionAt(Left);
        }

        public static bool CanEndAtRight(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.EndNode.CanEndConnectionAt(Right);
        }

        public static bool CanEndAtTop(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.EndNode.CanEndConnectionAt(Top);
        }

        public static bool CanEndAtBottom(this DiagramConnection connection)
        {
            EnsureThat.Ensure.Any.IsNotNull(connection, nameof(connection));
            return connection.EndNode.CanEndConnectionAt(Bottom);
        }

        /// <summary>
        /// A side is free for ending a connection when none of the node's outgoing connections
        /// starts from it, so one point name is not used for both an incoming end and an outgoing
        /// start on a node. Other incoming connections already ending there do not block it.
        /// </summary>
        public static bool CanEndConnectionAt(this DiagramNode node, string connectionPointName)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));

            return !node.GetOutgoingConnections().Any(
                connection => connectionPointName.Equals(connection.StartNodeConnectionPointName, StringComparison.Ordinal));
        }

        /// <summary>
        /// A side can host an outgoing start unless an incoming connection already ends at it. For
        /// example, if a connection arrives at this node's Top, CanStartConnectionFrom(node, "Top")
        /// is false, while another outgoing start on Top does not block it.
        /// </summary>
        public static bool CanStartConnectionFrom(this DiagramNode node, string connectionPointName)
        {
            EnsureThat.Ensure.Any.IsNotNull(node, nameof(node));
            EnsureThat.Ensure.String.IsNotNullOrEmpty(connectionPointName, nameof(connectionPointName));

            return !node.GetIncomingConnections().Any(
                connection => connectionPointName.Equals(connection.EndNodeConnectionPointName, StringComparison.Ordinal));
        }
    }
}

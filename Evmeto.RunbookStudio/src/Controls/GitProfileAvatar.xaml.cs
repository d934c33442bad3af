/*
 * Draws an avatar for a GitProfile by filling an ellipse with a colour chosen from the email's
 * hash and writing initials taken from the name. The work happens in the Profile change callback,
 * which sets the named parts directly. A new value that is not a GitProfile leaves the previous
 * colour and initials in place.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Interaction logic for GitProfileAvatar.xaml
    /// </summary>
    public partial class GitProfileAvatar : UserControl
    {
        /// <summary>
        /// The colour index comes from the hash modulo the array length, so adding, removing or
        /// reordering brushes changes the colour shown for existing emails.
        /// </summary>
        private static readonly SolidColorBrush[] AvatarBrushes =
        {
            Brushes.DarkGoldenrod,
            Brushes.DarkSlateBlue,
            Brushes.DarkCyan,
            Brushes.DarkGreen,
            Brushes.DarkKhaki,
            Brushes.DarkMagenta,
            Brushes.DarkOliveGreen,
            Brushes.DarkSlateGray,
            Brushes.DarkTurquoise,
            Brushes.DarkViolet,
            Brushes.DarkOrange,
            Brushes.DarkRed,
            Brushes.DarkSalmon,
            Brushes.DarkSeaGreen,
        };

        public static readonly DependencyProperty ProfileProperty =
            DependencyProperty.Register(nameof(Profile), typeof(GitProfile),
                typeof(GitProfileAvatar), new PropertyMetadata(null, ProfileChanged));

        public GitProfileAvatar()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;
        }

        public GitProfile Profile
        {
            get { return GetValue(ProfileProperty) as GitProfile; }
            set { SetValue(ProfileProperty, value); }
        }

        private static void ProfileChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GitProfileAvatar avatar))
            {
                return;
            }

            // A null Profile returns here, so clearing the property does not blank the avatar.
            if (!(args.NewValue is GitProfile profile))
            {
                return;
            }

            var stableHash = profile.Email.GetStableHashCode();
            // For example, a hash of -30 gives Abs 30, then 30 % 14 = 2, which picks DarkCyan.
            var avatarColorIndex = Math.Abs(stableHash) % AvatarBrushes.Length;
            var avatarColor = AvatarBrushes[avatarColorIndex];

            avatar.PART_Ellipse.Stroke = avatarColor;
            avatar.PART_Ellipse.Fill = avatarColor;

            // The name is upper-cased and split on space, dot, hyphen and underscore, with empty
            // pieces dropped. For example, "first.middle-last" gives FIRST, MIDDLE and LAST, and
            // so the initials FL.
            var names = profile.Name.ToUpperInvariant().Split(" .-_".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            switch (names.Length)
            {
                // No pieces means the name was empty or held only separators. RemoveEmptyEntries
                // makes sure each remaining piece has at least one character, so Substring(0, 1)
                // below cannot run past the end.
                case 0:
                    avatar.PART_Initials.Text = string.Empty;
                    break;
                case 1:
                    avatar.PART_Initials.Text = names[0].Substring(0, 1);
                    break;
                default:
                    avatar.PART_Initials.Text = names[0].Substring(0, 1) + names.Last().Substring(0, 1);
                    break;
            }
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using EveAI;

namespace Wellalin.PICalc
{
    /// <summary>
    /// General purpose helper methods for dealing with Icons.
    /// </summary>
    internal static class IconHelper
    {
        /// <summary>
        /// Gets the path for the icon file by converting the icon id to a filename.
        /// </summary>
        /// <param name="icon">The icon to look up.</param>
        /// <returns>The icon file path, otherwise a fallback.</returns>
        public static string GetIcon(Icon icon)
        {
            try
            {
                // A null icon, a name with no underscore, a non-numeric or overflowing part, or a
                // file missing on disk all end at the fallback.
                if (icon != null)
                {
                    // Split into the icon type ('64_xx_' i.e.)
                    // and path information.
                    string[] splitFile = icon.IconFile.Split('_');
                    if (splitFile != null)
                    {
                        // First entry in split name is the
                        // path "ObjectID". Second is for "IconType".
                        int iconPath = int.Parse(splitFile[0]);
                        // An IconFile of "7_12" becomes ICON_PATH + "7_64_12.png"; parsing drops
                        // leading zeros, so "07" gives "7", and segments after the second are
                        // ignored.
                        int iconType = int.Parse(splitFile[1]);

                        // Form the complete file name for the icon file.
                        string fileName = ICON_PATH + iconPath.ToString() + "_64_" + iconType.ToString() + ICON_EXT;
                        if (File.Exists(fileName))
                        {
                            // IconFile matches an existing .png.
                            return fileName;
                        }
                    }
                }
            }
            catch (ArgumentException) {}
            catch (IndexOutOfRangeException) {}
            catch (FormatException) {}
            catch (OverflowException) {}
            // Return fallback by default.
            return FallbackIcon;
        }

        /// <summary>
        /// Gets the URL of the icon to show where there is no icon available to show.
        /// </summary>
        public static string FallbackIcon
        {
            // This is a packaged resource, so it resolves even when the icons folder beside the
            // executable is absent.
            get { return "pack://application:,,,/iconFallback.png"; }
        }

        /// <summary>
        /// The virtual path for the EVE icons.
        /// </summary>
        internal static readonly string ICON_PATH = Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location) + "\\icons\\";
        /// <summary>
        /// The file extension of EVE icon files to look for.
        /// </summary>
        internal static readonly string ICON_EXT = ".png";
    }
}

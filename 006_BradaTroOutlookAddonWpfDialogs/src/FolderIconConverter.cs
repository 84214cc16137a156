/*
 * Maps a FolderKind bound value to a small folder icon for WPF bindings. All icons live in one
 * per-instance dictionary, which is built the first time a conversion reads it. Each image is
 * loaded from a pack URI in the assembly's Images folder and frozen. Kinds with no entry get the
 * plain folder icon, and converting back is refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    [ValueConversion(typeof(FolderKind), typeof(BitmapSource))]
    public class FolderIconConverter : IValueConverter
    {

        /// <summary>
        /// Lazy defers loading all six images until the first Convert call reads FolderIcons, and
        /// then keeps them for the converter's lifetime.
        /// </summary>
        readonly Lazy<Dictionary<FolderKind, BitmapSource>> folderIcons =
            new Lazy<Dictionary<FolderKind, BitmapSource>>(() =>
            new Dictionary<FolderKind, BitmapSource>()
            {
                {FolderKind.Folder, LoadFolderIcon("mailbox_sub_folder16.gif")},
                {FolderKind.Root, LoadFolderIcon("mailbox_folder16.gif")},
                {FolderKind.Inbox, LoadFolderIcon("mailbox_inbox_folder16.gif")},
                {FolderKind.SentItems, LoadFolderIcon("mailbox_sent_folder16.gif")},
                {FolderKind.DeletedItems, LoadFolderIcon("mailbox_del_folder16.gif")},
                {FolderKind.CalendarItems, LoadFolderIcon("calendar16.png")}
            });

        internal Dictionary<FolderKind, BitmapSource> FolderIcons
        {
            get { return folderIcons.Value; }
        }

        public static BitmapImage LoadFolderIcon(string imageFilename)
        {
            var dir = new Uri("pack://application:,,,/BradaTro.Outlook.Addon.WpfDialogs;component/Images/");
            // The base URI ends with a slash, so the file name is appended rather than replacing
            // the last segment: "calendar16.png" resolves to the Images/calendar16.png resource.
            var path = new Uri(dir, imageFilename);
            var image = new BitmapImage(path);
            // A frozen bitmap is immutable and can be shared across threads and bindings; the
            // CanFreeze check avoids the exception Freeze throws when freezing is not possible.
            if (image.CanFreeze)
                image.Freeze();
            return image;
        }

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ErrorCatcher.Execute(() =>
            {
                // Unboxing cast: a null or non-FolderKind value throws here, inside
                // ErrorCatcher.Execute.
                var folderKind = (FolderKind)value;
                BitmapSource icon;
                if (FolderIcons.TryGetValue(folderKind, out icon))
                    return icon;
                // Any kind without its own icon falls back to the plain folder icon.
                return FolderIcons[FolderKind.Folder];
            }, Constants.DefaultTraceCategory, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only; a two-way binding that writes back reaches this
            // exception.
            throw new NotSupportedException();
        }

        #endregion
    }
}

using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Elnono.AppFactory.Framework.Core;
using System;
using Java.Lang;
using File = Java.IO.File;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using FileNotFoundException = Java.IO.FileNotFoundException;

namespace Elnono.MobileAzureManager.Core.Droid.Provider
{
    [ContentProvider(new[] { "com.Elnono.MobileAzureManager.Droid.CachedFileProvider" }, Name = "com.Elnono.MobileAzureManager.Droid.CachedFileProvider",
        GrantUriPermissions = true)]
    public class CachedFileProvider : ContentProvider
    {
        // Built in OnCreate; code 1 means a single-segment path on this authority.
        private UriMatcher uriMatcher;
        private string _folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        public static string Authority = "com.Elnono.MobileAzureManager.Droid.CachedFileProvider";

        public override string GetType(Uri uri)
        {
            var code = uriMatcher.Match(uri);
            switch (code)
            {
                case 1:
                    return "text/plain";

                default:
                    return null;
            }
        }

        public override bool OnCreate()
        {
            uriMatcher = new UriMatcher(UriMatcher.NoMatch);
            uriMatcher.AddURI(Authority, "*", 1);

            return true;
        }

        public override ParcelFileDescriptor OpenFile(Uri uri, string mode)
        {
            Dalveno.Logger.LogVerbose("CachedFileProvider: OpenFile - Uri {0} mode {1}", uri, mode);

            int code = uriMatcher.Match(uri);
            if (code != 1)
            {
                Dalveno.Logger.LogWarning("CachedFileProvider: OpenFile - unsopperted uri {0}", uri);
                throw new FileNotFoundException("Unsupported uri: " + uri.ToString());
            }

            // A matching URI can still be rejected when its name resolves outside the folder.
            var file = GetCachedFile(uri);
            if (file == null)
            {
                Dalveno.Logger.LogWarning("CachedFileProvider: OpenFile - unsopperted uri {0}", uri);
                throw new FileNotFoundException("Unsupported uri: " + uri.ToString());
            }
            // The file is opened read-only, whatever mode was requested.
            var parcelFileDescriptor = ParcelFileDescriptor.Open(file, ParcelFileMode.ReadOnly);

            return parcelFileDescriptor;
        }

        public override ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            int code = uriMatcher.Match(uri);
            if (code != 1)
            {
                // An unmatched URI or a missing file gives a null cursor rather than an exception.
                return null;
            }

            MatrixCursor matrixCursor = null;
            var file = GetCachedFile(uri);
            if (file != null && file.Exists())
            {
                matrixCursor = new MatrixCursor(new[] { MediaStore.MediaColumns.DisplayName, MediaStore.MediaColumns.Size });
                // A single row holding the URI's last segment as display name and the file size in
                // bytes.
                matrixCursor.AddRow(new Object[] { uri.LastPathSegment, file.Length() });
            }
            return matrixCursor;
        }

        private File GetCachedFile(Uri uri)
        {
            var file = new File(_folder + Java.IO.File.Separator + uri.LastPathSegment);
            var basePath = new File(_folder + Java.IO.File.Separator).CanonicalPath;
            // The prefix always ends in a separator, so a file such as /x/docs2/f does not pass as
            // inside /x/docs.
            var prefix = basePath.EndsWith(Java.IO.File.Separator, StringComparison.Ordinal) ? basePath : basePath + Java.IO.File.Separator;
            // Canonicalizing resolves ".." segments, so a name like ../x points into the parent
            // folder, fails this test and yields null.
            if (!file.CanonicalPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                return null;
            }
            return file;
        }

        public override int Update(Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            // we do nothing
            return 0;
        }

        public override int Delete(Uri uri, string selection, string[] selectionArgs)
        {
            // we do nothing
            return 0;
        }

        // No row is created, so no new URI is returned.
        public override Uri Insert(Uri uri, ContentValues values)
        {
            // we do nothing
            return null;
        }
    }
}

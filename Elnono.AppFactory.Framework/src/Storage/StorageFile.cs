/*
 * Wraps a path string, set once at construction and exposed read-only.
 */
namespace Elnono.AppFactory.Framework.Storage
{
	public class StorageFile : IStorageFile
	{
		private string _path;
		public string Path { get { return _path; }}

		public StorageFile (string path)
		{
			_path = path;
		}		
	}
}

using System;
using System.Collections;
using System.Windows.Forms;

namespace SchemaExtender
{
	/// <summary>
	/// This class will enable storing meta-information about the data files.
	/// </summary>
	public class FileDictionary
	{
		// Create private structure.  This will enable us to store meta-information.
        private struct File
        {
            /// <summary>
            /// Matched with Equals against the entries added to the result of BuildFileList, so the
            /// order of entries decides the import order.
            /// </summary>
            public string fileName;
            public string friendlyName;
            public string coreFriendlyName;
            public bool coreFile;
            public bool selected;
        }

		private ArrayList fileList;

		/// <summary>
		/// Constructor.
		/// </summary>
		public FileDictionary()
		{
			this.fileList = new ArrayList();
		}

		/// <summary>
		/// Method to remove all items from the ArrayList.
		/// This is only needed if we are altering the dataset and
		/// reloading the core files dynamically.
		/// </summary>
		public void Reset()
		{
			this.fileList.Clear();
		}

		/// <summary>
		/// Populates the file names.  This will use the names from the friendly list
		/// and return a string array with the filenames only.  This is used by
		/// the core to import the LDIF files into Active Directory.
		/// </summary>
		/// <param name="selectedNames"></param>
		/// <returns></returns>
		public string[] BuildFileList( string[] selectedNames )
		{
            // First, mark the selected files.
            foreach ( string s in selectedNames )
			{
                // Every entry with a matching friendly name is marked, so duplicate friendly names
                // are all selected. Marks are never cleared here; they persist from earlier calls
                // until Reset.
                for (int i = 0; i < fileList.Count; i++ )
				{
                    // File is a struct, so the element is a copy; the change only reaches the list
                    // because it is written back below.
                    File myFile = (File)fileList[i];
                    if (s.Equals(myFile.friendlyName))
					{
                        myFile.selected = true;
                        fileList[i] = myFile;
                    }
                }
            }

            // Next, get all the dependencies of the "selected" items.
            ArrayList results = new ArrayList();
            foreach (File myFile in fileList )
			{
                if (myFile.selected)
				{
                    // A null dependency name throws here, as does a null friendly name on any
                    // entry when compared below.
                    if ( myFile.coreFriendlyName.Length > 0 )
					{
                        foreach (File myFile2 in fileList )
						{
                            // Only the direct dependency is added; a dependency of a dependency is
                            // not followed unless it is itself selected.
                            if (myFile2.friendlyName.Equals(myFile.coreFriendlyName) &&
							    ( ! results.Contains( myFile2.fileName ))) 
							{
                                // Dependencies go first so they import before the files that need
                                // them. A selected file that is also a dependency appears twice,
                                // once here and once below.
                                results.Add( myFile2.fileName );
                            }
                        }
                    }
                }
            }

            // Now populate with the selected items.
            foreach (File myFile in fileList )
			{
                if (myFile.selected)
                {
                    results.Add(myFile.fileName);
                }
            }

            // Example: selecting "B" which depends on "A" gives [A's file, B's file].
            return (string[]) results.ToArray( typeof( string ) );
		}

		/// <summary>
		/// Add method for the xml import utility.
		/// This method is used to add a file to the ArrayList and store the
		/// meta-information for the file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="friendlyName"></param>
		/// <param name="coreFriendlyName"></param>
		public void Add(string fileName, string friendlyName, string coreFriendlyName)
		{
			File tmpFile = new File();
			tmpFile.fileName = fileName;
			tmpFile.friendlyName = friendlyName;
			tmpFile.coreFriendlyName = coreFriendlyName;
			tmpFile.coreFile = false;
			tmpFile.selected = false;

			this.fileList.Add(tmpFile);
		}

		/// <summary>
		/// This method is used to add dependent information to an already
		/// existing friendly name.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="coreFriendlyName"></param>
		public void AddDependency(string fileName, string coreFriendlyName)
		{
			for (int i = 0; i < this.fileList.Count; i++ )
			{
				File tmpStruct = (File) this.fileList[i];
				// Only the first entry with this file name gets the dependency; a file name that
				// is not found is skipped without error.
				if ( tmpStruct.fileName.Equals( fileName ) )
				{
					// If a record is found, store the friendly name of the
					// file it depends on.
					tmpStruct.coreFriendlyName = coreFriendlyName;
					this.fileList[i] = tmpStruct;
					break;
				}
			}

			// Go through the list and mark the file as core.
			for (int i = 0; i < this.fileList.Count; i++ )
			{
				File tmpStruct = (File) this.fileList[i];
				// Marks only the first entry with the core friendly name, which then stops
				// appearing in GetNames.
				if ( tmpStruct.friendlyName.Equals( coreFriendlyName ) )
				{
					tmpStruct.coreFile = true;
					this.fileList[i] = tmpStruct;
					break;
				}
			}
		}

		/// <summary>
		/// Method to return whether the
		/// file is contained within this list.
		/// </summary>
		/// <param name="fileName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool Contains( string fileName )
		{
			bool result = false;
			foreach ( File myFile in this.fileList )
			{
				// Comparison is ordinal and case-sensitive.
				if ( myFile.fileName.Equals( fileName ) )
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Method to remove a given file, returns
		/// false if the file is not found.
		/// </summary>
		/// <param name="fileName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool Remove( string fileName )
		{
			bool result = false;
			foreach ( File myFile in this.fileList )
			{
				if ( myFile.fileName.Equals( fileName ) )
				{
					// ArrayList.Remove deletes the first element equal to this struct by value;
					// the loop breaks right away, since changing the list while enumerating it
					// would throw on the next step.
					this.fileList.Remove( myFile );
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Getter method for the fileName string. This method will
		/// loop through the list and build a list of all file names.
		/// </summary>
		/// <returns></returns>
		public string[] GetFiles()
		{
			string[] result = new String[this.fileList.Count];

			// Loop through the list and select the fileName portion only.
			// This string[] is used to sequentially import the LDIF files, so
			// we only need to send the path and name of the file any contained
			// data is not necessary.
			int i = 0;
			// Returns every entry in insertion order, including core files and ignoring selection.
			foreach ( File myFile in this.fileList )
			{
				result[i] = myFile.fileName;
				i++;
			}

			return result;
		}

		/// <summary>
		/// Getter method for the friendly name string. Returns the friendly
		/// names of all files that are not core files.
		/// </summary>
		/// <returns></returns>
		public string[] GetNames()
		{
			ArrayList tmpArray = new ArrayList();

			// Loop through the list and select the friendlyName portion only.
			foreach ( File myFile in this.fileList )
			{
				// Core files are hidden so only files that others may depend on are chosen
				// indirectly through BuildFileList.
				if ( !myFile.coreFile )
				{
                    tmpArray.Add( myFile.friendlyName );
                }
			}

			string[] result = (string[]) tmpArray.ToArray( typeof( string ) );

			return result;
		}
	}
}

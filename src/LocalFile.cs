using UnityEngine;

/// <summary>
/// A world file: its name without the .xml extension and the folder holding it.
/// </summary>
public class LocalFile
{
	public string name;
	public string folder;

	public LocalFile(string fileName, string fileFolder)
	{
		name = fileName;
		folder = fileFolder;
	}
}

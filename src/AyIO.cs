/*
 * Reads and writes text files under Unity's persistent data path, with every file name taken
 * relative to filePrefix. Writers and the line reader are closed in finally blocks.
 */
using UnityEngine;
using System.IO;

public static class AyIO
{
	/// <summary>
	/// Evaluated once, when the class is first used; FullPath and every read and write method
	/// prefix file names with it.
	/// </summary>
	public static string filePrefix = Application.persistentDataPath + "/";


	//Input is the Content, Filename the name of the file
	public static void StringToFile(string input, string fileName)
	{
		 
		StreamWriter writer = new StreamWriter(filePrefix + fileName);
		try
		{
			writer.Write(input);
		}
		finally
		{
			writer.Close();
		}
	}

	/// <summary>
	/// Returns an empty string when the file does not exist.
	/// </summary>
	public static string StringFromFile(string fileName)
	{
		string inputstring = filePrefix + fileName; 
		string resultstring = string.Empty;
		
		
		if (File.Exists(inputstring))
		{
			StreamReader sr = new StreamReader(inputstring);
			resultstring = sr.ReadToEnd();
			sr.Close();
		}
		
		
		return resultstring;
	}

	// Will Append a line to a text file and create it if it does not exist.
	public static void AppendLineToFile(string newLine, string fileName)
	{
		string fullPath = FullPath (fileName);
	    
		StreamWriter streamWriter = File.Exists(fullPath) ? File.AppendText(fullPath) : File.CreateText(fullPath);
		try
		{
			streamWriter.WriteLine(newLine);
		}
		finally
		{
			streamWriter.Close();
		}
	}

	/// <summary>
	/// Does nothing for a null callback or a missing file; lines are read until Peek reports the
	/// end of the stream.
	/// </summary>
	public static void ProcessEachLineFromFile(System.Action<string> forEachLine, string fileName)
	{
		if (forEachLine==null)
			return;

		string inputstring = filePrefix + fileName;
		if (File.Exists(inputstring))
		{
			StreamReader sr = new StreamReader(inputstring);
			try
			{
				while(sr.Peek()>=0)
					forEachLine(sr.ReadLine());
			}
			finally
			{
				sr.Close();
			}
		}
	}

	public static string FullPath(string endPath)
	{
		return filePrefix + endPath;
	}
}

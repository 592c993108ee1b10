using System;
using System.Collections.Generic;

//Argumentos de los eventos de SFS: lo que trae cada evento del servidor de juegos, por nombre
public class SFSArgs : EventArgs
{
	private Dictionary<string, object> arguments;

	public SFSArgs(Dictionary<string, object> args)
	{
		arguments = args != null ? args : new Dictionary<string, object>();
	}

	public Dictionary<string, object> args
	{
		get { return arguments; }
	}
}

/*
 * Event data holding the string dictionary passed to its constructor.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SlotArgs:EventArgs{

	public readonly Dictionary<string,string> args;

	public SlotArgs(Dictionary<string,string> p){
		this.args = p;
	}
}

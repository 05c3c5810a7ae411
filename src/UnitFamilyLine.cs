/*
 * Serializable wrapper holding one list of units.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnitFamilyLine
{
	public List<Unit> unitList;
}

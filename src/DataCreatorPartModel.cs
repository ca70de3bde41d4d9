/*
 * Holds the creator part rows for serialization and has no logic of its own.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DataCreatorPartModel
{
	public List<DataCreatorPart> data = new List<DataCreatorPart>();

	public DataCreatorPartModel()
	{
	}

	public DataCreatorPartModel(List<DataCreatorPart> data)
	{
		this.data = data;
	}
}

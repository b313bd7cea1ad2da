/*
 * Protobuf contracts for news content: a list wrapper, and items that each carry localized text,
 * an icon URL and a box height.
 */
using UnityEngine;
using System;

[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
public class DENewsItemList {
	public DENewsItem[] items;
}

[Serializable]
[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
public class DENewsItem {
	public DELocalizedString text;
	public string iconURL;
	public int boxHeight;
	
	/// <summary>
	/// The empty constructor allows the object to be created before its fields are filled in.
	/// </summary>
	public DENewsItem() {
	}
	
	public DENewsItem(DELocalizedString text, string iconURL, int boxHeight) {
		this.text = text;
		this.iconURL = iconURL;
		this.boxHeight = boxHeight;
	}
}

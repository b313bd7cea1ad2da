using System.Text.Json;

// The older text format of DEObjectData: a JSON object whose keys are kept as text, e.g. {"id":3,"pos":{"x":1.5}}.
// Numbers without a fraction become ints, others floats; true/false become bools; objects and arrays become
// sub data (an array's items under the keys "0", "1", ...).
public class DEObjectData_Old
{
	string text;
	
	public static DEObjectData_Old FromString(string s)
	{
		DEObjectData_Old old = new DEObjectData_Old();
		old.text = s;
		return old;
	}
	
	
	public DEObjectData ToNewFormat()
	{
		try
		{
			using(JsonDocument document = JsonDocument.Parse(text))
			{
				if(document.RootElement.ValueKind != JsonValueKind.Object)
					return null;
				return ToData(document.RootElement);
			}
		}
		catch(JsonException)
		{
			return null;
		}
	}
	
	
	static DEObjectData ToData(JsonElement element)
	{
		DEObjectData data = new DEObjectData();
		if(element.ValueKind == JsonValueKind.Array)
		{
			int i = 0;
			foreach(JsonElement item in element.EnumerateArray())
				SetValue(data, (i++).ToString(), item);
		}
		else
		{
			foreach(JsonProperty property in element.EnumerateObject())
				SetValue(data, property.Name, property.Value);
		}
		return data;
	}
	
	
	static void SetValue(DEObjectData data, string key, JsonElement value)
	{
		int i;
		switch(value.ValueKind)
		{
			case JsonValueKind.Object:
			case JsonValueKind.Array:
				data.SetData(key, ToData(value));
				break;
			case JsonValueKind.String:
				data.SetString(key, value.GetString());
				break;
			case JsonValueKind.Number:
				if(value.TryGetInt32(out i))
					data.SetInt(key, i);
				else
					data.SetFloat(key, value.GetSingle());
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				data.SetBool(key, value.GetBoolean());
				break;
		}
	}
	
	
	public override string ToString()
	{
		return text;
	}
}

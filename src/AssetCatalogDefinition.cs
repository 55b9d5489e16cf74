using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class AssetCatalogDefinition : iJSON
{
	public AssetCategories	category;
	public string   		resourcePath;
	public bool 			foldout 			= false;
	public bool 			toggled;
	
	public string 			label;
	public UnityEngine.Object 	asset;
	
	public float 			delay;
	public float 			time;

	public bool				loop;
	public bool				AllowPool;
	
	public AudioType		audioType;
	public float			volume;
	
	public bool 			loggingEnabled;
	
	public IDictionary Serialize()
	{
		var j = new Dictionary<string, object>();

		j.Add ("l",  label 			  );
		j.Add ("rp", resourcePath 		  );
		if(category != AssetCategories.PREFAB) j.Add ("c" , (int) category );
		if(foldout ) { j.Add("f" , 1); }
		if(toggled ) { j.Add("t" , 1); }
		if(loggingEnabled ) { j.Add("le" , 1); }
		if(AllowPool ) { j.Add("p" , 1); }
		if(delay > 0) { j.Add("d" , delay); }
		if(time  > 0) { j.Add("ti", time); }
		if(category == AssetCategories.AUDIO_CLIP)
		{
			if(loop) { j.Add("lp" , 1); }
			if(audioType != AudioType.ACC) { j.Add("at" , (int) audioType); }
			if(volume > 0 ) { j.Add("v" , volume); }
		}
		
		return j;
	}

	public void Deserialize(IDictionary data)
	{
		label 			= (string)data["l"];
		resourcePath 	= (string)data["rp"];
		category 		= (AssetCategories)((data.Contains("c")) ? Convert.ToInt32(data["c"]):1);
         
		foldout			= (data.Contains("f"));
		toggled			= (data.Contains("t"));
		AllowPool   	= (data.Contains("p"));

		loggingEnabled 	= (data.Contains("le"));
             
		delay			= (data.Contains("d"))	? System.Convert.ToSingle(data["d"]) :0;
		time			= (data.Contains("ti"))	? System.Convert.ToSingle(data["ti"]):0;
             
		if(category == AssetCategories.AUDIO_CLIP)
		{
			loop     	= (data.Contains("lp"));
			audioType 	= (AudioType)((data.Contains("at"))		? Convert.ToInt32(data["at"]) :1);
			volume		= (data.Contains("v"))  			? System.Convert.ToSingle(data["v" ]):0;
			
		}
	}
}

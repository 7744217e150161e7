/*
 * Builds a fixed catalog of maze packages at startup and stores each player's progress in
 * PlayerPrefs. Level ids run through a whole package, and the page that holds a level is found by
 * dividing its id by the 16 levels per page. Progress keys are built from the package's internal
 * name, so a package's saved data stays tied to that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A maze package whose pages each hold a 4x4 grid of levels; every level on a page shares the
/// page's size and color.
/// </summary>
public class PackageDesc
{	public struct Page
	{	public int width,height;
		public Color color;
	}
	
	public int id;
	public string name;
	public string internalname;
	public string desc;
	public List<Page> pages=new List<Page>();
	
	public PackageDesc(int _id,string _name,string _desc,string _internalname)
	{	id=_id;
		name=_name;
		desc=_desc;
		internalname=_internalname;
	}
	
	public void AddPage(int w,int h,float r,float g,float b)
	{	Page l;
	    l=new Page();
		l.width=w;
		l.height=h;
		l.color=new Color(r,g,b);
	    pages.Add(l);
	}
	
	public int GetLevelWidth(int levelid)
	{	int which=levelid/(GetPageRows()*GetPageColumns());
		return pages[which].width;
	}
	
	public int GetLevelHeight(int levelid)
	{	int which=levelid/(GetPageRows()*GetPageColumns());
		return pages[which].height;
	}
	
	public Color GetLevelColor(int levelid)
	{	int which=levelid/(GetPageRows()*GetPageColumns());
		return pages[which].color;
	}
	
	/// <summary>
	/// Levels of one package get consecutive seeds, offset by the internal name's hash.
	/// </summary>
	public int GetLevelSeed(int levelid)
	{	return internalname.GetHashCode()+levelid;
	}
	
	/// <summary>
	/// Three pages give 3*4*4 = 48 levels.
	/// </summary>
	public int GetLevelCount()
	{	return pages.Count*GetPageRows()*GetPageColumns();
	}
	
	public int GetPageRows()
	{	return 4;
	}
	
	public int GetPageColumns()
	{   return 4;	
	}
}

public class PrettyMazeGlobal
{	public static int CurrentPackage;
	public static int CurrentLevel;
	public static List<PackageDesc> Packages;
	
	/// <summary>
	/// The package id equals its index in Packages, because each id is Packages.Count taken before
	/// the Add.
	/// </summary>
	static PrettyMazeGlobal()
	{	Packages=new List<PackageDesc>();
		PackageDesc pd=new PackageDesc(Packages.Count,"Easy Mazes","7x7 to 10x10","easy_pack");
		pd.AddPage(7,7,0.3f,0.3f,0.8f);
		pd.AddPage(8,8,0.3f,0.7f,0.3f);
		pd.AddPage(9,9,0.5f,0.5f,0.0f);
		Packages.Add(pd);
		

		pd=new PackageDesc(Packages.Count,"Medium Mazes","13x13 to 15x15","medium_pack");
		pd.AddPage(13,13,0.8f,0.0f,0.0f);
		pd.AddPage(14,14,1.0f,0.7f,0.7f);
		pd.AddPage(15,15,0.9f,0.9f,0.5f);
		Packages.Add(pd);
	}
	
	public static int GetLevelDoneCount(int packageid)
	{	PackageDesc p=Packages[packageid];
		int count=0;
		// Reads PlayerPrefs once per level, so the cost grows with the level count.
		for(int l=0;l<p.GetLevelCount();l++)
		{if(IsLevelDone(packageid,l))
			count++;
		}
		return count;
	}
	
	public static void SetLastLevelPlayed(int packageid,int level)
	{	PlayerPrefs.SetInt(GetLastLevelKey(packageid),level);
	}
	
	public static int GetLastLevelPlayed(int packageid)
	{	return PlayerPrefs.GetInt(GetLastLevelKey(packageid),-1);
	}
	
	static string GetLastLevelKey(int packageid)
	{	return "LastLevel_"+Packages[packageid].internalname;
	}
	
	public static bool IsLevelDone(int packageid,int level)
	{	return PlayerPrefs.GetInt(GetLevelDoneKey(packageid,level),0)==1;
	}
	
	static string GetLevelDoneKey(int packageid,int level)
	{	return "LevelDone"+Packages[packageid].internalname+":"+level;
	}
	
	public static void SetLevelDone(int packageid,int level)
	{	PlayerPrefs.SetInt(GetLevelDoneKey(packageid,level),1);
	}
}

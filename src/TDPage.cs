/*
 * Base for screens: an FContainer subclass taking an argument dictionary, with empty virtual Start
 * and Update hooks for subclasses to override.
 */
using System.Collections.Generic;

public class TDPage : FContainer
{
	public static float nextScrollTime = 0;
	public static float maxScrollDT = 0.5f;
	public static float curScrollDT = maxScrollDT;
	public static float minScrollDT = 0.1f;
	public TDPage(Dictionary<string, object> args)
	{
	}
	public virtual void Start()
	{
	}
	
	public virtual void Update()
	{
	}
}

/*
 * Script actions for integer arithmetic, value copying and grouped execution. Each arithmetic
 * action checks that every operand variable is set and reports int; otherwise it logs an error and
 * does nothing, and on success it writes the result through setValue. ScriptActions runs its list
 * immediately, PostActions defers it through MainLogic.Post, and TimerFunc schedules it from
 * Awake.
 */
using UnityEngine;

public class AddFunc : ScriptAction
{
	public ScriptVariable lhs;
	public ScriptVariable rhs;
	public ScriptVariable dst;

	protected override void RunImp()
	{
		if (lhs == null || rhs == null || dst==null) 
		{
			LogError("");
			return;
		}
		if (lhs.getType() != typeof(int) || rhs.getType() != typeof(int) || dst.getType() != typeof(int)) 
		{
			LogError("");
			return;
		}
		
		// Addition is unchecked by default, so int.MaxValue + 1 wraps to int.MinValue.
		dst.setValue((int)lhs.getValue() + (int)rhs.getValue());
	}
}
public class AddEqualFunc : ScriptAction
{
	public ScriptVariable variable;
	public ScriptVariable add;
	
	protected override void RunImp()
	{
		if (variable == null || add == null) 
		{
			LogError("");
			return;
		}
		if (variable.getType() != typeof(int) || add.getType() != typeof(int)) 
		{
			LogError("");
			return;
		}
		
		// Reads and writes the same variable, so 5 plus 3 stores 8 back into it.
		variable.setValue((int)variable.getValue() + (int)add.getValue());
	}
}
public class SubFunc : ScriptAction
{
	public ScriptVariable lhs;
	public ScriptVariable rhs;
	public ScriptVariable dst;
	
	protected override void RunImp()
	{
		if (lhs == null || rhs == null || dst==null) 
		{
		
			LogError("");
			return;
		}
		if (lhs.getType() != typeof(int) || rhs.getType() != typeof(int) || dst.getType() != typeof(int)) 
		{
		
			LogError("");
			return;
		}
		
		dst.setValue((int)lhs.getValue() - (int)rhs.getValue());
	}
}
public class SubEqualFunc : ScriptAction
{
	public ScriptVariable variable;
	public ScriptVariable sub;
	
	protected override void RunImp()
	{
		if (variable == null || sub == null) 
		{			
			LogError("");
			return;
		}
		if (variable.getType() != typeof(int) || sub.getType() != typeof(int)) 
		{
			LogError("");
			return;
		}
		
		variable.setValue((int)variable.getValue() - (int)sub.getValue());
	}
}
public class ScriptActions : ScriptAction
{
	public ScriptAction[] actions;
	
	protected override void RunImp()
	{
		// Actions run in array order; a null array or a null entry throws.
		foreach (ScriptAction action in actions) {
			action.Run();
		}
	}
}
public class SetVariableValue : ScriptAction
{
	public ScriptVariable dst;
	public ScriptVariable src;
	
	protected override void RunImp()
	{
		if (dst == null) {
			LogError("");
			return;
		}
		if (src == null) {		
			LogError("");
			return;
		}
		// Types must match exactly, so a source of a derived type is rejected.
		if (dst.getType() != src.getType()) {
			LogError("");
			return;
		}
		
		dst.setValue(src.getValue());
	}
}
public class PostActions : ScriptAction
{
	public ScriptAction[] actions;
	
	protected override void RunImp()
	{
		// actions is read when the posted delegate runs, not when RunImp runs, so edits made in
		// between take effect.
		MainLogic.Instance.Post(delegate{
			foreach (ScriptAction action in actions) {
				action.Run();
			}
		});
	}
}
public class TimerFunc : ScriptAction
{
	public float second;
	public ScriptAction[] actions;
	
	protected void Awake()
	{		
		// IsValid is checked when the timer fires, so a component that became invalid while
		// waiting runs nothing. The timer starts at Awake, not at Run.
		Singleton<TimerManager>.instance.AddTimer((obj)=>{
			if(!this.IsValid())
				return;
			foreach (ScriptAction action in actions) {
				action.Run();
			}
		},null,second);
	}
}

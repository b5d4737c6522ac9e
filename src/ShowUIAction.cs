/*
 * Shows the UI window named behaviorName, then runs each callback action. If the name has no
 * Table_UIWnd row, nothing is shown. When the row's Name equals the type name of UIBehavior, the
 * showParams are copied by name into the OnShowUIParams component found under the shown behavior.
 * Otherwise the method behaviorName + "OnShow" is looked up on
 * ScriptDataTypes.ShowUIFunctionTypes, and its parameters are filled by name from showParams and
 * passed as the show arguments.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class ShowUIAction : ScriptAction
{
	[Serializable]
	public struct Param
	{
		public string dataType;
		public string name;
		public ScriptVariable variable;
	}



	
	[ReadOnly]
    public string behaviorName;
	
	public ScriptAction[] callback;

	[ReadOnly]
	public Param[] showParams;



	protected override void RunImp()
	{


        // Both branches share this and run it from the show callback.
        System.Action<UIBehavior> cb = (UIBehavior behavior) =>
        {


            foreach (ScriptAction action in callback)
            {
                action.Run();
            }

        };

        Table_UIWnd ui = Table_UIWnd.getByName(behaviorName);
        if (ui == null)
            return;

        if (ui.Name == typeof(UIBehavior).Name)
        {
            UIBehavior.ShowUIByNameCallback(behaviorName, (UIBehavior behavior) =>
            {
                OnShowUIParams uiParams = behavior.GetComponentInChildren<OnShowUIParams>();
                if (uiParams != null)
                {
                    // Every show parameter that has a variable is copied into each same-named
                    // slot that has one; unmatched names are ignored.
                    for (int i = 0; i < showParams.Length; i++)
                    {
                        for (int j = 0; j < uiParams.showParams.Length; j++)
                        {
                            if (uiParams.showParams[j].name == showParams[i].name && uiParams.showParams[j].variable != null && showParams[i].variable != null)
                            {
                                uiParams.showParams[j].variable.setValue(showParams[i].variable.getValue());
                            }
                        }
                    }

                }

                cb(behavior);

            }, new object[] { });
        }
        else
        {

			// If the method is not found, the window is shown with no arguments.
			MethodInfo onShowMethodInfo = ScriptableUtils.getMethod(ScriptDataTypes.ShowUIFunctionTypes, behaviorName + "OnShow");
			
			object[] paramList = new object[]{};
			
			if (onShowMethodInfo != null)
			{
				List<ParameterInfo> paramInfo = ScriptableUtils.getParams(onShowMethodInfo,false,true);
				
				paramList = new object[paramInfo.Count];
				
				for(int i = 0;i<paramInfo.Count;i++)
				{
					for (int j = 0; j < showParams.Length; j++)
					{
						// A parameter with no matching name stays null, and when two show params
						// share a name, the later one wins.
						if (showParams[j].name == paramInfo[i].Name && showParams[j].variable != null)
						{
							paramList[i] = showParams[j].variable.getValue();
						}
					}
				}
				
			}
			
            UIBehavior.ShowUIByNameCallback(behaviorName, cb, paramList);
        }
		
	}
}

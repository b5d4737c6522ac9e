using UnityEngine;
using hcore;

/// <summary>
/// 框架log系统
/// </summary>

public class FrameworkLog : LogSystem<FrameworkLog>
{
}

/// <summary>
/// 逻辑log系统，用于log跟框架无关的逻辑
/// </summary>

public class LogicLog : LogSystem<LogicLog>
{
}

/// <summary>
/// 游戏log系统
/// </summary>
/// 
public class GameLog : LogSystem<GameLog>
{
}

/// <summary>
/// ui 行为 log系统
/// </summary>
/// 
public class UIBehaviorLog : LogSystem<UIBehaviorLog>
{
}

/// <summary>
/// 场景log系统
/// </summary>
public class SceneLog : LogSystem<SceneLog>
{
}

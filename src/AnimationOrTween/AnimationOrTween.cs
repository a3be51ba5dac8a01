using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Direction tells the animation where to go.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Values are signed so a direction can be used as a multiplier; Toggle at 0 carries no
		/// direction.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What to do when the tweening has finished.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Signs match Direction, so a finished tween disables when its direction equals this
		/// value.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// What to do if the opposite tween is currently playing and we're asked to play in the other direction.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing,
		/// <summary>
		/// Applies when the opposite tween is already playing.
		/// </summary>
		EnableThenPlay,
	}

	/// <summary>
	/// What triggers the tween.
	/// </summary>

	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		/// <summary>
		/// The True and False variants fire on only one edge of hover, press, activate or select.
		/// </summary>
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}

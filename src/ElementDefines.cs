/*
 * Declares board element enums for elimination results, colors, combos and explosions;
 * ElementCombo's members from Normal to Dye are distinct powers of two.
 */
using System;

public enum EliminateResult
{
	None,
	CollectionCollect,
	ObstacleBreak,
	JamSpread,
	CottonCandyCollect,
	FlyMobCollect,
	TargetElementCollect,
    MusicNoteMove,
}

[Serializable]
public enum ElementColor
{
	None,
	Red,
	Blue,
	Green,
	Yellow,
	Purple,
	Brown,
    Popcorn,
    MagicMirror,
}

public enum ElementCombo
{
	None = -1,
	Invalid = 0,
	Normal = 1,
	Fish = 2,
	Striped = 4,
	Square = 8,
	Color = 16,
	Dye = 32,
}

public enum ComplexType
{
	None,
	DyeBomb,
	ColorBomb,
	SquareBomb,
	HorizontalBomb,
	VerticalBomb,
	Fish,
}

public enum EliminateType
{
	Invalid,
	Noraml,
	Sideward,
}

public enum ExplodeType
{
	None = 0,
	Horizontal = 1,
	Vertical = 2,
	Square = 3,
	Color = 4,
	Dye = 6,
	Cross = 7,
	/// <summary>
	/// Each paired value is twice the first named ElementCombo value plus the second, so
	/// Square_Striped is 2 × 8 + 4 = 20.
	/// </summary>
	Striped_Striped = 12,
	Square_Striped = 20,
	Square_Square = 24,
	Color_Striped = 36,
	Color_Square = 40,
	Color_Color = 48,
	Dye_Striped = 68,
	Dye_Square = 72,
	Dye_Color = 80,
	Dye_Dye = 96,
}

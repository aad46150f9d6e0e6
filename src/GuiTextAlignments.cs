/*
 * Bit flags for text alignment, so values can be combined; Middle combines both centre flags.
 */
using System;

[Flags]
public enum GuiTextAlignments
{
	None = 0,
	Left = 1,
	Right = 2,
	HorizontalCenter = 4,
	Top = 8,
	Bottom = 16,
	VerticalCenter = 32,
	Middle = HorizontalCenter | VerticalCenter
}

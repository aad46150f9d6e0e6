/// <summary>
/// Vertical layers of a level, ordered from ceiling down to floor; PlaneCount and Background share
/// 7, and PlayerLogic casts row numbers to this type.
/// </summary>
public enum Niveau
{
	Ceiling,               //  0
	CeilingObstacle3,      //  1
	CeilingObstacle2,      //  2
	CeilingObstacle1,      //  3
	CeilingObstacle0,      //  4
	FloorObstacle,         //  5
	Floor,                 //  6
	PlaneCount =     Floor + 1, //  7
	Background =     Floor + 1, //  7
	Item,                  //  8
	Count                  //  9
}

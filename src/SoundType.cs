/// <summary>
/// The kind of noise passed to iCanHear listeners with each sound.
/// </summary>
public enum SoundType {
	DecoyCall,
	DogBark,
	ItemGotten,
	LBFFootstep,
	LBFRoar,
	PlayerWhistle,
	RockThrown,
	TripWire
}

/*
 * Holds one score entry: the constructor copies its five arguments into settable properties, with
 * score as a float and level as an int.
 */
using UnityEngine;

public class HighScore{	
	
	public HighScore (int _magician, string _name, float _score, string _fbid, int _level) {		
		magician = _magician;
		score = _score;				
		name = _name;		
		fbid = _fbid;
		level = _level;
	}
	
	public float score { get; set; }
	public int magician { get; set; }		
	public string name { get; set; }
	public string fbid { get; set; }
	public int level { get; set; }

}

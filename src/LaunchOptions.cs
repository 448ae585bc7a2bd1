/*
 * Reads a set of boolean launch flags from the process command line once, on first access to
 * Instance, and exposes them as read-only properties. Each flag is true when its text appears
 * anywhere in the command line, so a longer argument that contains it also counts.
 */
using UnityEngine;

public class LaunchOptions  {
	static LaunchOptions _instance;
	private bool _touchInput;
	private bool _cheats;
	private bool _logMePlenty;
	private bool _touchDebugger;
	private bool _startover;

	public LaunchOptions(){}

	public static LaunchOptions Instance{
		get{
			if(_instance == null){
				_instance = new LaunchOptions();
				// Any exception while reading is logged as a warning and leaves the flags not yet
				// read as false.
				_instance.ReadValues();
			}
			return _instance;
		}
	}

	public bool touchInput{
		get{
			return _touchInput;
		}
	}
	public bool cheats{
		get{
			return _cheats;
		}
	}
	public bool logMePlenty{
		get{
			return _logMePlenty;
		}
	}
	public bool touchDebugger{
		get{
			return _touchDebugger;
		}
	}
    public bool startover
    {
        get
        {
            return _startover;
        }
    }


	private void ReadValues(){
		try{
			ReadValuesInternal();
		}catch(System.Exception e){
			Debug.LogWarning(e);
		}
	}

	private void ReadValuesInternal(){
		// if it fails, we don't want the app to crash. Thus, the wrapper:
		_touchInput = 			System.Environment.CommandLine.Contains("--touchInput");
		_cheats = 				System.Environment.CommandLine.Contains("--klancyk");
		_logMePlenty = 			System.Environment.CommandLine.Contains("--logs");
		_touchDebugger = 		System.Environment.CommandLine.Contains("--touchDebugger");
        _startover = System.Environment.CommandLine.Contains("--startover");
	}
	
}

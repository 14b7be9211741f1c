/// <summary>
/// Plain data classes and enums with no behavior, used as payload shapes for lesson sessions:
/// execution parameters, login details, start-play and limit messages built from scene targets and
/// steps, quaternion sync data, highlight requests and queued task records. The VRXNotify member
/// names match action strings such as "SocketClientStarted", which SocketClient broadcasts.
/// </summary>
public class VRXExecParam {
	public string name;
	public string type;
	public string param;
	public string path;
	public int UIType;
}

public enum VRXHighlightComponentType {
	None,
	Drivepipe,
	OilConservator,
	LeadWire,
	TerminalBox,
	MechanismCase,
	Chiller,
	OilLeakage
};

public class VRXLoginData {
	public string studentNum;
	public string studentName;
}

public enum VRXMode {
	None,
	Teaching,
	Study,
	Training,
	Examination
}

public enum VRXNotify {
	None,
	SocketClientStarted,
	SetLimitList,
	StartPlay,
	Pause,
	Resume,
	SetVolume,
	SyncData,
	HighlightComponent,
	ResetAngle,
	ExtraData,
	ExecParam,
	LessonClose,
	LoginInfo
};

public enum VRXTaskType {
	Once,
	Queue
};

public class VRXStep {
	public string stepName;
	public int currentStep;
	public int subStep;
}

public class VRXTarget {
	public string sceneName;
	public VRXStep step;
}

public class VRXLimit {
	public string sceneName;
	/// <summary>
	/// Steps is an array, so one limit entry can list several steps within the same scene.
	/// </summary>
	public VRXStep[] steps;
}

public class VRXActionStartPlay {
	public string lessonName;
	public string studentName;
	public int mode;
	public VRXTarget target;
	public VRXLimit[] limitList;
}

public class VRXActionSetLimit {
	public string lessonName;
	public int mode;
	public VRXLimit[] limitList;
}

public class VRXSyncData {
	public float[] quaternion;
}

/// <summary>
/// Each index is a VRXHighlightComponentType value.
/// </summary>
public class VRXHighlightComponent {
	public int[] index;
}

public class VRXTask {
	public uint id;
	public VRXTaskType type;
	public System.Action<uint> action;
	/// <summary>
	/// Each callback has a matching flag for whether it has been invoked.
	/// </summary>
	public bool actionCalled;
	public System.Action<uint> actionFinish;
	public bool actionFinishCalled;
	public bool finished;
	public int timeout;
}

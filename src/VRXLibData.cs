public struct VRXExecParam {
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

public struct VRXLoginData {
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

/// <summary>
/// Member names match the action strings passed to SocketClient listeners, such as
/// "SocketClientStarted", so renaming one breaks matching by name.
/// </summary>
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
	Immediate,
	Queue
};

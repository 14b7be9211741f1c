/*
 * Connects Unity to SocketClientSingleton. Only the instance the singleton resolves to acts: it
 * survives scene loads and starts the socket one frame after Start, passing the lesson name and
 * ActionNotify as the callback. ActionNotify then forwards each notification to every listener
 * added through AddListener. Outside debug mode it polls SocketClientSingleton.exitFlag each
 * frame; once the flag is set it closes the socket, calls destroyCurrentProcess and quits. The
 * lesson name, debug mode and process teardown are virtual hooks for subclasses.
 */
using System.Collections;
using System;
using UnityEngine;
    
namespace Baidu.VR
{
    public class SocketClient : Singleton2<SocketClient>
    {
        protected SocketClient() { }

        public bool debug = true;
        

        private String _lessonName = "";

        public String lessonName{
            get {
                // Empty string doubles as the "not fetched" marker, so if getPackageName returns
                // "" (as the base does) it is called again on every read.
                if (_lessonName == "") {
                    _lessonName = getPackageName();
                }
                return _lessonName;
            }
        }
        private Action<String, String, String> mActionNotify;
        
        private bool isStarted;
        public bool IsStarted{
            get {
                return isStarted;
            }
        }

        void Awake(){
            if (Instance == null) {
            }
        }

        void Start()
        {
            // Duplicate instances skip this, so they neither persist nor start the socket.
            if (Instance == this) {
                DontDestroyOnLoad(gameObject);
                StartCoroutine(DelayStart());
            }
        }

        void Update()
        {
            if (Instance != this) {
                return;
            }
            // In debug mode the exit flag is never checked, so the app is never closed from here.
            if (IsDebug()) {
                return;
            }
            if (SocketClientSingleton.exitFlag) {
                SocketClientSingleton.Instance.closeSocket();
                destroyCurrentProcess();
                Application.Quit();
            }
        }
        void OnDestroy(){
            if (Instance == this) {
                if (SocketClientSingleton.IsInstanceValid) {
                    SocketClientSingleton.Instance.closeSocket();
                }
            }
        }
        IEnumerator DelayStart(){
            yield return null;
            SocketClientSingleton.Instance.Start(lessonName, ActionNotify);
            // isStarted becomes true only after the singleton's Start returns, just before
            // listeners receive "SocketClientStarted".
            isStarted = true;
            ActionNotify("SocketClientStarted", "", "");
        }

        public void AddListener(Action<String, String, String> action){
            mActionNotify += action;
        }

        public void RemoveListener(Action<String, String, String> action){
            mActionNotify -= action;
        }
        
        public void ActionNotify(String action, string json, string data){
            // The delegate is null when no listener is registered, including after every listener
            // has been removed.
            if (mActionNotify != null) {
                mActionNotify(action, json, data);
            }
        }

        public virtual bool IsDebug() {
            return debug;
        }
        public virtual void destroyCurrentProcess() {
        }

        public virtual string getPackageName(){
            return "";
        }
    }
}

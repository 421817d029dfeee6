/*
 * Keeps one persistent log listener. It turns each new error, exception or assert log into a crash
 * report with a parsed class name, function and class type, and sends it to the tracker. When the
 * game manager's IsCheat flag is set, it also shows the report in the error panel. A message
 * identical to the one just reported is skipped, and duplicate instances destroy themselves in
 * Awake.
 */
using UnityEngine;
using System;

public class UnityPerformanceHelper : MonoBehaviour
{
    public string UPID;

    static UnityPerformanceHelper _unityPerformanceHelper = null;

    private string _lastLogCondition;
    private string _lastLogStackTrace;

    void Awake()
    {
        if (_unityPerformanceHelper != null && _unityPerformanceHelper != this)
        {
            Destroy(gameObject);
            return;
        }

        _unityPerformanceHelper = this;
        // Survives scene loads, so logging stays hooked for the whole session.
        DontDestroyOnLoad(gameObject);

        Init();
    }

    private void Init()
    {
    }

    void OnEnable()
    {
        // The subscription follows the enable state, so a disabled helper receives no logs.
        Application.logMessageReceived += OnLogMessageReceived;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }
        
    void OnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            // Logs missing either text are dropped and do not update the last-seen pair.
            if (string.IsNullOrEmpty(condition) || string.IsNullOrEmpty(stackTrace))
            {
                return;
            }

            // 错误信息相同时， 不输出
            if (condition != _lastLogCondition || stackTrace != _lastLogStackTrace)
            {
                // Any field the parsing below cannot find keeps the text "null". Asserts always
                // keep class_name as "null".
                string class_name = "null";
                string function = "null";
                string class_type = "null";
                int i = -1;
                int j = -1;

                if (type == LogType.Error)
                {
                    class_name = "Error";
                }
                else if (type == LogType.Exception)
                {
                    // An exception condition such as "NullReferenceException: Object reference..."
                    // gives the class name "NullReferenceException".
                    i = condition.IndexOf(':');
                    if (i != -1)
                    {
                        class_name = condition.Substring(0, i);
                    }
                    else
                    {
                        class_name = "Exception";
                    }
                }
                                        
                // For a trace such as "UnityEngine.Debug:LogError(Object)\nFoo:Bar()", function
                // becomes "Foo" and class_type becomes "Bar". Both are taken from the line after
                // the first newline.
                i = stackTrace.IndexOf("UnityEngine.Debug:");
                if (i != -1)
                {
                    i = stackTrace.IndexOf('\n');
                    if (i != -1)
                    {
                        j = stackTrace.IndexOf(':', i);
                        if (j != -1)
                        {
                            // Skips the newline itself.
                            i ++;
                            function = stackTrace.Substring(i, j - i);

                            i = j + 1;
                            j = stackTrace.IndexOf('(', i);
                            if (j != -1)
                            {
                                class_type = stackTrace.Substring(i, j - i);
                            }
                        }                        
                    }
                }
                else // Assert
                {
                    // Runs for every trace without the Debug frame, exceptions included. For
                    // "Foo.Bar () ...", function is "Foo" and class_type is "Bar", the text
                    // between the first dot and the next space.
                    i = stackTrace.IndexOf('.');
                    if (i != -1)
                    {
                        function = stackTrace.Substring(0, i);

                        j = stackTrace.IndexOf(' ', i);
                        if (j != -1)
                        {
                            // Skips the dot.
                            i ++;
                            class_type = stackTrace.Substring(i, j - i);
                        }
                    }
                }

				string content = condition + "\n" + stackTrace;
				Tracker.Instance.TrackCrashReport(class_name, function, class_type, content);

                if (GameManager.Instance.IsCheat)
                {
					if (ErrorBox.current == null)
					{
						GameObject prefab = ResourceUtils.Load<GameObject>("ErrorBox");
						// ErrorBox.Awake runs during Instantiate and registers the new panel as
						// current, so Show below has a target.
						GameObject.Instantiate(prefab);
					}

					ErrorBox.current.Show(content);
                }

                // Stored only after reporting, so the same message is reported again once a
                // different one has come in between.
                _lastLogCondition = condition;
                _lastLogStackTrace = stackTrace;
            }
        }
    }
}

/*
 * Records the first command-line argument as the startup file and supports console diagnostics:
 * one handler prints dispatcher operation names, read through a non-public property, and another
 * prints unhandled dispatcher exceptions and marks them handled.
 */
using System;
using System.Linq;
using System.Windows;
using Zenlavik.WPF;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Reflection;

namespace Pelvetro
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly PropertyInfo namePropertyInfo;
        private readonly HashSet<string> operationNames = new HashSet<string>();

        public App()
        {
            // Looked up once here, so each posted operation costs only a GetValue call and not a
            // fresh reflection search.
            namePropertyInfo =
                typeof(DispatcherOperation).GetProperty("Name",
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.GetProperty);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Count() > 0)
            {
                UICommon.StartupFileName = e.Args[0];
            }
        }

        private void Hooks_OperationPosted(object sender, DispatcherHookEventArgs e)
        {
            var name = namePropertyInfo.GetValue(e.Operation, new object[] { }).ToString();

            // The set makes each distinct name print only on its first post.
            if (!operationNames.Contains(name))
            {
                operationNames.Add(name);
                Console.WriteLine(name);
            }

            // A name like "A.B.C.KeyboardNavigation.D" has KeyboardNavigation at index 3, so such
            // operations print on every post.
            if (name.Split('.')[3] == "KeyboardNavigation")
            {
                Console.WriteLine(name);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception);
            // Marking the exception handled keeps the application running after it is logged.
            e.Handled = true;
        }
    }
}

/*
 * Runs LoginCustomAction outside an installer: each name=value argument becomes a context
 * parameter, then Install and Commit share one state table.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace LoginCustomAction.Example
{
    public static class Install
    {
        public static void Main(string[] args)
        {
            LoginCustomAction action = new LoginCustomAction();
            action.Context = new InstallContext();
            foreach (string arg in args)
            {
                // Splits at the first '=', so "password=a=b" gives the value "a=b"; without an
                // '=', IndexOf returns -1 and Substring throws.
                int equals = arg.IndexOf('=');
                action.Context.Parameters[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }
            Hashtable state = new Hashtable();
            action.Install(state);
            action.Commit(state);
            Console.WriteLine("Installed into " + action.Context.Parameters["path"]);
        }
    }
}

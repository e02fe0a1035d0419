// LoginService (004) loads this file into its Script (ScriptControl) at sign-in; it calls nothing in it.

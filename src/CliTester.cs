using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the command line when this object starts. Initialize returns at once on later calls, so
/// several testers register everything only once.
/// </summary>
public class CliTester : MonoBehaviour
{
	void Start ()
    {
        CommandLineInterface.Initialize();
	}	
}

/// <summary>
/// Commands are kept by lower-cased name. A typed line becomes a name and words, each word goes
/// through the converter for its parameter's type, and the delegate is called through reflection.
/// </summary>
static public class CommandLineInterface
{
    //NOTE - used for debugging
    static public System.Action<string> logCallback = Debug.Log;

//NOTE - currently not used but code allows for use case of grabbing / displaying command list and descriptions
#region data member and class _Command
    class Command
    {
        public System.Delegate operation;
        public string desc;
    }
    static Dictionary<string, Command> _commands = new Dictionary<string, Command>(10);
#endregion

#region parameter type support
    static Dictionary<System.Type, System.Func<string, object>> _conversions = new Dictionary<System.Type, System.Func<string, object>>(10);
    static public void AddTypeConverter<T>( System.Func<string, T> processor )
    {
        var type = typeof(T);
        // Wraps the typed converter so converters of every type fit in one dictionary; value types
        // come back boxed.
        System.Func<string, object> newConversion = (string str) => { return processor( str ); };
        // Add throws ArgumentException when the type already has a converter, so Initialize would
        // throw on a second run without its guard.
        _conversions.Add( type, newConversion );
    }

    static public bool IsTypeSupported<T>()
    {
        var type = typeof(T);
        return _conversions.ContainsKey(type);
    }
#endregion

#region add commands
    static public void AddCommand( string name, System.Action callback, string desc="" )
    {
        AddCommandBase( name, callback, desc );
    }

    // NOTE - taken out expanded parameter functions because after 2 parameters the args list should be converted to a param rather than
    //        implementing an exhaustive list of all possible type groupings until we find a problem
    static public void AddCommand<T>( string name, System.Action<T> callback, string desc="" )
    {
        AddCommandBase( name, callback, desc );
    }
    static public void AddCommand<T1, T2>( string name, System.Action<T1, T2> callback, string desc="" )
    {
        AddCommandBase( name, callback, desc );
    }
    // END - Add commands done above
    #endregion

#region command processing
    public enum Result
    {
        SUCCESS,
        ERROR__TYPE_CONVERSION_MISSING,
        ERROR__ARGUMENT_COUNT_MISMATCH,
        ERROR__NO_FUNCTION_OF_THAT_NAME
    }

    static public Result ProcessCommand(string inputString)
    {
        // A null line throws here. An empty line ends as ERROR__NO_FUNCTION_OF_THAT_NAME.
        inputString = inputString.Trim();

        string funcName = string.Empty;
        string[] parameters = null;

        //last parameter can have a '"'
        if (inputString.Contains("\""))
        {
            //just split and get first command
            var spaceLoc = inputString.IndexOf(' ');
            // With no space the whole line is the name, and the empty rest gives no arguments.
            if (spaceLoc == -1) spaceLoc = inputString.Length;
            funcName = inputString.Substring(0, spaceLoc);

            // for the parameters - remove the name and call BuildQuotedArguments to check for 1 block of optional quotes
            var leftOverString = inputString.Substring(spaceLoc);
            parameters = BuildQuotedArguments(leftOverString);
        }
        else
        {
            //otherwise just split
            var data = inputString.Split(' ');
            // Consecutive spaces give empty words: "add 1  2" gives the words "1", "", "2".
            funcName = data[0];

            //grab remaining and do command
            parameters = new string[data.Length - 1];
            for (int i = 1; i < data.Length; ++i)
            {
                parameters[i-1] = data[i];
            }
        }

        return ExecuteCommand( funcName, parameters );
    }

    static public Result ExecuteCommand(string name, string[] parameters)
    {
        var funcName = name.ToLower();

        // retrieve correct command
        if (!_commands.ContainsKey(funcName))
        {
            return Result.ERROR__NO_FUNCTION_OF_THAT_NAME;
        }
        var staticDCommand = _commands[funcName];
        var staticDel = staticDCommand.operation;

        // build array of objects to pass into invoke
        object[] invokeArgs=null;
        Result result = BuildObjectArguments( out invokeArgs, staticDel, parameters );        
        if (result != Result.SUCCESS)
        {
            return result;
        }

        // unpack delegate at delegate's target with the generic object args generated above
        staticDel.Method.Invoke( staticDel.Target, invokeArgs );
        // Reached only when the command returns. An exception it throws comes out wrapped in
        // TargetInvocationException and is not caught here.
        return Result.SUCCESS;
    }
#endregion

#region private
    // limited support for multiple parameters separated by spaces with one quoted group -- no quotes means last word after the last space
    static string[] BuildQuotedArguments( string parameterString )
    {
        //don't touch original string
        var trimStr = parameterString.Substring(0).Trim();
        // Words are pushed as found, and the reversal at the end returns them in input order: a "b
        // c" d gives a, b c, d.
        Stack<string> stringStack = new Stack<string>(5);
        while(trimStr.Length>0)
        {
            var spa = trimStr.IndexOf(' ');
            var qua = trimStr.IndexOf('"');

            //single word left
            if(spa==-1 && qua==-1 )
            {
                stringStack.Push(trimStr);
                trimStr = string.Empty;
            }
            //no quotes, just iterate normally
            else if (qua==-1 || (spa!=-1 && spa<qua))
            {
                stringStack.Push( trimStr.Substring(0, spa) );
                trimStr = trimStr.Substring( spa+1 );
            }
            //quotes exist and no space or appears first
            else if(spa==-1 || qua<spa)
            {
                var finalQua = trimStr.IndexOf('"', qua+1);
                if (finalQua==-1)
                {
                    // An unmatched quote is dropped, and the rest of the line, spaces included,
                    // becomes one argument: x"y z gives "xy z".
                    stringStack.Push( trimStr.Substring(0, qua) + trimStr.Substring(qua+1));
                    trimStr = string.Empty;
                }
                else
                {
                    // Text just before the opening quote joins the quoted text. Text right after
                    // the closing quote starts a new argument: a"b c"d gives "ab c", "d".
                    stringStack.Push( trimStr.Substring(0, qua) + trimStr.Substring( qua+1, finalQua-qua-1 ) );
                    trimStr = trimStr.Length > finalQua+1 
                        ? trimStr.Substring(finalQua+1) : string.Empty;
                }
            }
            trimStr = trimStr.Trim();
        }

        var arguments = stringStack.ToArray();
        System.Array.Reverse(arguments);
        return arguments;
    }

    static void AddCommandBase( string name, System.Delegate del, string desc )
    {
        Command command = new Command();
        command.operation = del;
        command.desc = desc;
        // A later registration of the same name, in any case, replaces the earlier command.
        _commands[ name.ToLower() ] = command;
    }

    static Result BuildObjectArguments( out object[] invokeArgs, System.Delegate op, string[] inputParameters )
    {
        invokeArgs = null;

        var parmInfos = op.Method.GetParameters();

        //if we're passed several words and the function takes one string, collapse them into one string
        if (parmInfos.Length == 1 && parmInfos[0].ParameterType == typeof(string) && inputParameters.Length>1)
        {
            // Empty words from runs of spaces rejoin as those spaces. With no words at all, the
            // count check below still fails.
            var joinedString = string.Join(" ", inputParameters);
            inputParameters = new string[1];
            inputParameters[0] = joinedString;
        }

        //ensure proper number of arguments
        if (parmInfos.Length != inputParameters.Length)
        {
            return Result.ERROR__ARGUMENT_COUNT_MISMATCH;
        }

        int argLen = parmInfos.Length;
        invokeArgs = new object[argLen];
        System.Type parmType;
        System.Func<string, object> converter;
        for (int i=0; i<argLen; ++i)
        {
            parmType = parmInfos[i].ParameterType;
            // Every parameter type needs a converter for exactly that type, string included.
            if ( ! _conversions.ContainsKey(parmType) )
            {
                Debug.Log("no conversion for type: " + parmType.ToString());
                return Result.ERROR__TYPE_CONVERSION_MISSING;
            }

            //run object through converter
            converter = _conversions[parmType];
            // Only FormatException is mapped. A number too large for int gives OverflowException,
            // which reaches the caller.
            try { invokeArgs[i] = converter( inputParameters[i] ); }
            catch (System.FormatException) { return Result.ERROR__TYPE_CONVERSION_MISSING; }
        }

        return Result.SUCCESS;
    }


    static bool _initialized = false;
    static public void Initialize()
    {
        if(_initialized)
        {
            return;
        }
        AddTypeConverter<int>((string str) => { return int.Parse(str); });
        // float.Parse follows the current culture, so the decimal separator it accepts depends on
        // the machine.
        AddTypeConverter<float>((string str) => { return float.Parse(str); });
        AddTypeConverter<string>((string str) => { return str; });

        AddCommand<string>( "echo", LogTest, string.Empty);
        AddCommand( "help", ListAllCommands, string.Empty );
        _initialized = true;
    }

    //note - the output method here is not optimal becuse it does a string concatentation in a write loop
    static void ListAllCommands()
    {
        logCallback("list of commands.");
        logCallback("name. parameter-type-1 parameter-type-2 ...");
        string output = string.Empty;
        foreach(var item in _commands)
        {
            output = item.Key + ".  ";
            
            // With no desc, each parameter type is listed, e.g. "echo.  System.String  ".
            if (item.Value.desc != string.Empty)
            {
                output += item.Value.desc;
            }
            else
            {
                //ie - don't show parameters if desc exists for command
                var parameters = item.Value.operation.Method.GetParameters();
                foreach (var parameter in parameters)
                {
                    output += parameter.ParameterType.ToString() + "  ";
                }
            }

            logCallback( output );
        }
    }

    static void LogTest( string input )
    {
        logCallback(input);
    }
#endregion
}

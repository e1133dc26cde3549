/*
 * Drives a PEPPER instance through a transaction and an end-of-day run and prints each option list
 * it gets back. The transaction goes through prepare, start and finalize in that order. Start's
 * Future is first polled with isReady and then waited on. Terminal subclasses Instance and stores
 * the output options of each finished-operation callback in Results, keyed by operation number;
 * these are read back at the end. Option keys carry the type prefix that Helper's list mapping
 * reads: 'i' for integers, 's' for strings and 'h' for a child list, as in "hReceipt".
 */
using pepperdotnet;
using System;
using System.Collections.Generic;

const int TRANSACTION = 4;
const int END_OF_DAY = 7;

var terminal = new Terminal(0, 1);

Print("configure", terminal.Configure(new OptionList { { "sLanguage", new Option("de") } }));

var input = new OptionList
{
    { "iAmount", new Option(1250L) },
    { "sCurrency", new Option("EUR") },
    { "hReceipt", new Option(new OptionList { { "iCopies", new Option(2L) }, { "sHeader", new Option("Autohaus") } }) },
};
Print("prepare", terminal.Prepare(TRANSACTION, input).get());
Future started = terminal.Start(TRANSACTION, input);
Console.WriteLine($"start ready: {started.isReady()}");
// Once the operation is ready, Future caches that fact, so the get below returns without querying
// the status again.
started.waitCompletion();
Print("start", started.get());
Print("finalize", terminal.Finalize(TRANSACTION, new OptionList()).get());

Print("execute", terminal.Execute(END_OF_DAY, new OptionList { { "iShift", new Option(1L) } }).get());
Print("utility", terminal.Utility(new OptionList { { "sQuery", new Option("version") } }));
Print("auxiliary", terminal.Auxiliary(new OptionList { { "sUser", new Option("kasse1") } }).get());

Print("callback result of the transaction", terminal.Results.getAndRemove(TRANSACTION));
Print("callback result of the end of day", terminal.Results.getAndKeep(END_OF_DAY));

terminal.pepFreeInstance();
Console.WriteLine("instance freed");

static void Print(string title, OptionList options)
{
    Console.WriteLine($"{title}: {Format(options)}");
}

static string Format(OptionList options)
{
    var parts = new List<string>();
    foreach (var option in options)
    {
        // Any type other than INT or STRING is treated as a child list and formatted recursively,
        // so hReceipt prints as hReceipt={...} with its own entries inside the braces.
        string value = option.Value.getiType() switch
        {
            Option.INT => option.Value.getInt().ToString(),
            Option.STRING => '"' + option.Value.getString() + '"',
            _ => Format(option.Value.getList()),
        };
        parts.Add($"{option.Key}={value}");
    }
    return "{" + string.Join(", ", parts) + "}";
}

/// <summary>A PEPPER instance whose callback keeps each finished operation's output options.</summary>
public class Terminal : Instance
{
    public ResultMap<int, OptionList> Results { get; } = new ResultMap<int, OptionList>();

    public Terminal(int implementation, int instanceId) : base(implementation, instanceId) { }

    public override void callback(int p_iCallbackEvent, int p_iCallbackOption, OptionList p_cOutputOptions, OptionList p_pInputOptions)
    {
        // Every callback is logged. Per PepperConstants, for event 3 p_iCallbackOption is the
        // operation and p_cOutputOptions its output, and only that event is stored.
        Console.WriteLine($"callback: event {p_iCallbackEvent}{(p_iCallbackEvent == CALLBACK_EVENT_OPERATION_FINISHED ? " (operation finished)" : "")}, operation {p_iCallbackOption}");
        if (p_iCallbackEvent == CALLBACK_EVENT_OPERATION_FINISHED)
        {
            Results.Set(p_iCallbackOption, p_cOutputOptions);
        }
    }

    public OptionList Configure(OptionList options) => pepConfigure(options);
    public Future Prepare(int operation, OptionList options) => pepPrepareOperation(operation, options);
    public Future Start(int operation, OptionList options) => pepStartOperation(operation, options);
    public Future Execute(int operation, OptionList options) => pepExecuteOperation(operation, options);
    public Future Finalize(int operation, OptionList options) => pepFinalizeOperation(operation, options);
    public OptionList Utility(OptionList options) => pepUtility(options);
    public Future Auxiliary(OptionList options) => pepAuxiliary(options);
}

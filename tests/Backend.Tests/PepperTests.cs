/*
 * Tests drive the pepperdotnet wrapper through TestInstance, a subclass that makes each pep* call
 * public and records every callback it receives. Most tests build their own instance with
 * implementation 0, and the operation tests configure it first. The tests check that failures
 * carry a status code in PepperException, that nested option lists survive the round trip in
 * order, and that operations run in separate steps or in one call. They also check that only a
 * finished operation calls back, and how ResultMap keeps, removes and refuses keys.
 */
using pepperdotnet;
using System.Collections.Generic;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Adds no logic of its own: each public method forwards to one pep* call, so the tests see
    /// exactly what the base class returns or throws.
    /// </summary>
    public class TestInstance : Instance
    {
        /// <summary>
        /// Stores the callback arguments in arrival order, both option lists included, so a test
        /// can count and inspect the callbacks after the call that caused them.
        /// </summary>
        public readonly List<(int Event, int Option, OptionList Output, OptionList Input)> Calls = new();

        /// <summary>
        /// The implementation index goes straight to the base constructor, so construction itself
        /// can throw, as -1 does in P1.
        /// </summary>
        public TestInstance(int implementation) : base(implementation, 7) { }

        /// <summary>
        /// Only records the call and never asserts, so a failing check cannot surface from inside
        /// the callback.
        /// </summary>
        public override void callback(int p_iCallbackEvent, int p_iCallbackOption, OptionList p_cOutputOptions, OptionList p_pInputOptions)
        {
            Calls.Add((p_iCallbackEvent, p_iCallbackOption, p_cOutputOptions, p_pInputOptions));
        }

        public OptionList Configure(OptionList options) => pepConfigure(options);
        public Future Prepare(int operation, OptionList options) => pepPrepareOperation(operation, options);
        public Future Start(int operation, OptionList options) => pepStartOperation(operation, options);
        public Future Execute(int operation, OptionList options) => pepExecuteOperation(operation, options);
        public Future Finalize(int operation, OptionList options) => pepFinalizeOperation(operation, options);
        public OptionList Utility(OptionList options) => pepUtility(options);
        public Future Auxiliary(OptionList options) => pepAuxiliary(options);
    }

    public class PepperTests
    {
        /// <summary>
        /// Builds a new list on each call, so a test can add entries to one result without touching
        /// other inputs.
        /// </summary>
        static OptionList Amount(long amount) => new OptionList { { "iAmount", new Option(amount) }, { "sCurrency", new Option("EUR") } };

        [Fact]
        public void P1_CreateAndFree_FailuresCarryTheCode()
        {
            var instance = new TestInstance(0);
            instance.pepFreeInstance();

            // Freeing a second time must fail with ERROR_INVALID_HANDLE, which shows the first
            // free leaves the handle unusable.
            var second = Assert.Throws<PepperException>(() => instance.pepFreeInstance());
            Assert.Equal(PepperDotNet.ERROR_INVALID_HANDLE, second.getFunctionResult());

            var undefined = Assert.Throws<PepperException>(() => new TestInstance(-1));
            Assert.Equal(PepperDotNet.ERROR_UNDEFINED_IMPLEMENTATION, undefined.getFunctionResult());
        }

        [Fact]
        public void P2_ConfigureReturnsOutputOptions()
        {
            var instance = new TestInstance(0);
            var output = instance.Configure(new OptionList { { "sLanguage", new Option("de") } });

            Assert.Equal("de", output["sLanguage"].getString());

            // A failed configure throws its own status, before any output options are read.
            instance.pepFreeInstance();
            var failed = Assert.Throws<PepperException>(() => instance.Configure(new OptionList()));
            Assert.Equal(PepperDotNet.ERROR_INVALID_HANDLE, failed.getFunctionResult());
            Assert.DoesNotContain("option list", failed.Message);
        }

        [Fact]
        public void P3_OperationInSteps()
        {
            var instance = new TestInstance(0);
            instance.Configure(new OptionList());

            // The prepared Future is already ready, so get needs no wait here, and its output
            // repeats the input amount of 1250.
            var prepared = instance.Prepare(4, Amount(1250));
            Assert.True(prepared.isReady());
            Assert.Equal(1250, prepared.get()["iAmount"].getInt());

            var started = instance.Start(4, Amount(1250));
            started.waitCompletion();
            Assert.Equal("EUR", started.get()["sCurrency"].getString());
            // Two calls for the same operation 4 still get different operation ids.
            Assert.NotEqual(prepared.getOperationId(), started.getOperationId());

            // Finalizing with empty input gives an empty output list.
            Assert.Empty(instance.Finalize(4, new OptionList()).get());
        }

        [Fact]
        public void P4_OperationInOneCall()
        {
            var instance = new TestInstance(0);
            instance.Configure(new OptionList());

            Assert.Equal(99, instance.Execute(7, Amount(99)).get()["iAmount"].getInt());
        }

        [Fact]
        public void P5_UtilityAndAuxiliary()
        {
            var instance = new TestInstance(0);

            // Utility returns its OptionList directly, while Auxiliary returns a Future that is
            // read with get.
            Assert.Equal("version", instance.Utility(new OptionList { { "sQuery", new Option("version") } })["sQuery"].getString());
            Assert.Equal("kasse1", instance.Auxiliary(new OptionList { { "sUser", new Option("kasse1") } }).get()["sUser"].getString());
        }

        [Fact]
        public void P6_FinishedOperationCallsBack()
        {
            var instance = new TestInstance(0);
            instance.Configure(new OptionList());

            instance.Prepare(4, Amount(5));
            // Preparing alone raises no callback; only the following Execute must add exactly one.
            Assert.Empty(instance.Calls);
            instance.Execute(4, Amount(5));

            var call = Assert.Single(instance.Calls);
            // The callback option is the operation number passed to Execute, here 4.
            Assert.Equal((PepperConstants.CALLBACK_EVENT_OPERATION_FINISHED, 4), (call.Event, call.Option));
            Assert.Equal(5, call.Output["iAmount"].getInt());
            Assert.Equal("EUR", call.Input["sCurrency"].getString());
        }

        [Fact]
        public void P7_OptionsCrossAndComeBack_WrongTypeThrows()
        {
            var input = Amount(10);
            // In these keys, i goes with integers, s with strings and h with nested lists; the
            // nesting here is two levels deep.
            input.Add("hReceipt", new Option(new OptionList { { "hInner", new Option(new OptionList { { "iCopies", new Option(2L) } }) } }));

            var output = new TestInstance(0).Utility(input);

            // Output keys come back in insertion order.
            Assert.Equal(new[] { "iAmount", "sCurrency", "hReceipt" }, output.Keys);
            Assert.Equal(2, output["hReceipt"].getList()["hInner"].getList()["iCopies"].getInt());
            // Reading an option as the wrong type throws, and the status for a string read of an
            // integer is -1.
            Assert.Equal(-1, Assert.Throws<PepperException>(() => output["iAmount"].getString()).getFunctionResult());
            Assert.Throws<PepperException>(() => output["sCurrency"].getList());

            var instance = new TestInstance(0);
            var configured = instance.Configure(new OptionList { { "iTimeoutSec", new Option(31L) }, { "hHost", new Option(new OptionList { { "sAddr", new Option("kasse-3") }, { "iPort", new Option(20007L) } }) } });
            // An output list can be changed and sent back as input; the new value 45 replaces the
            // configured 31.
            configured["iTimeoutSec"] = new Option(45L);
            var sentBack = instance.Utility(configured);
            Assert.Equal(new[] { "iTimeoutSec", "hHost" }, sentBack.Keys);
            Assert.Equal(45, sentBack["iTimeoutSec"].getInt());
            Assert.Equal("kasse-3", sentBack["hHost"].getList()["sAddr"].getString());
            Assert.Equal(20007, sentBack["hHost"].getList()["iPort"].getInt());
        }

        [Fact]
        public void OptionWithUnknownPrefixIsRefused()
        {
            // A key whose prefix is none of the known ones is refused with status -1 before any
            // output is produced.
            var ex = Assert.Throws<PepperException>(() => new TestInstance(0).Utility(new OptionList { { "xAmount", new Option(1L) } }));
            Assert.Equal(-1, ex.getFunctionResult());
        }

        [Fact]
        public void P8_ResultMapKeepsRemovesAndRefusesMissingKeys()
        {
            var results = new ResultMap<int, string>();
            results.Set(4, "first");
            // Setting the same key twice keeps only the last value.
            results.Set(4, "paid");

            Assert.Equal("paid", results.getAndKeep(4));
            Assert.Equal("paid", results.getAndRemove(4));
            // A missing key throws status -1, whether it was removed (key 4) or never set (key 5).
            Assert.Equal(-1, Assert.Throws<PepperException>(() => results.getAndRemove(4)).getFunctionResult());
            Assert.Equal(-1, Assert.Throws<PepperException>(() => results.getAndKeep(5)).getFunctionResult());
        }
    }
}

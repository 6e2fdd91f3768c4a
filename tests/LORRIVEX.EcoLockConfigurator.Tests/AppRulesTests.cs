using System.Runtime.CompilerServices;
using LORRIVEX.EcoLockConfigurator.Messaging;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Rules of the app's own parts that need no window: a messenger subscription holds its recipient
/// only weakly.
/// </summary>
public class AppRulesTests
{
    private class Recipient
    {
        public string Received;
        public void Receive(string message) => Received = message;
        public MessageAction Subscribe() => new MessageAction<string>(this, message => Received = "lambda " + message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static (MessageAction, MessageAction, WeakReference) Subscribe()
    {
        var recipient = new Recipient();
        var method = new MessageAction<string>(recipient, recipient.Receive);
        var lambda = recipient.Subscribe();

        Assert.True(method.Execute("one"));
        Assert.Equal("one", recipient.Received);
        Assert.True(lambda.Execute("two"));
        Assert.Equal("lambda two", recipient.Received);
        return (method, lambda, new WeakReference(recipient));
    }

    [Fact]
    public void A_subscription_lets_its_recipient_be_collected()
    {
        var (method, lambda, recipient) = Subscribe();

        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        Assert.False(recipient.IsAlive);
        Assert.False(method.Execute("three"));
        Assert.False(lambda.Execute("three"));
    }
}

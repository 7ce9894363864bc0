using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scene and the player loop are shared by the whole process, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new mission in the host's scene, with its own save folder, played through the host's commands.
/// </summary>
public class Play
{
    protected readonly StringWriter screen = new StringWriter();
    protected readonly Host host;
    protected GameManager manager => host.manager;
    protected string chat => host.Plugged<TextMeshProUGUI>("chatText").text;
    protected Vector3 diver => host.diver.transform.position;
    protected string echoImage => host.Plugged<Image>("echoGraphDisplayImage").sprite.name;
    protected bool busy => host.Plugged<Image>("activeImageComponent").sprite.name == "Busy";

    public Play()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        host = new Host(screen);
    }

    protected void Do(params string[] _commands)
    {
        foreach (string command in _commands)
        {
            host.Execute(command);
        }
    }

    protected CurioScript Curio(string _tagIdent)
    {
        return host.curios.Find(_curio => _curio.tagIdent == _tagIdent);
    }

    // Walks to the curio and waits for her question
    protected void Reach(string _tagIdent)
    {
        Vector3 at = Curio(_tagIdent).transform.position;
        Do("wait 13", FormattableString.Invariant($"click {at.x} {at.y}"), "wait 10");
    }

    // What the game logged while the play ran
    protected static string Logged(Action _play)
    {
        TextWriter error = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try
        {
            _play();
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    protected void At(float _x, float _y)
    {
        Assert.True(Vector2.Distance(diver, new Vector2(_x, _y)) < 0.01f, $"the diver is at {diver.x}, {diver.y}");
    }

    protected float Bar(int _slot)
    {
        return manager.mechanicStatBars[_slot].fillAmount;
    }
}

/*
 * Runs the action on form.xml through Program.Run and checks its output against a separately
 * loaded copy of the form, edited to the expected result: target q1 removes questions 2 and 3 and
 * one answer, q6 changes nothing, and a trailing blank id fails with a message and changes
 * nothing.
 */
using System.Xml;
using Xunit;

public class RevertToDefaultValueActionTests
{
	private readonly XmlDocument _form = new XmlDocument();

	private Task<string> Run(string targetIds)
	{
		_form.Load("form.xml");
		return Program.Run(new RevertToDefaultValueAction.RevertToDefaultValueAction(), "form.xml", targetIds);
	}

	[Fact]
	public async Task RevertRemovesTheAnswersThatDefaultFromTheTarget()
	{
		var output = await Run("q1");
		foreach (XmlNode n in _form.SelectNodes("//q[@id='2' or @id='3'] | //a[@aid='00000000-0000-0000-0000-0000000000b1']"))
		{
			n.ParentNode.RemoveChild(n);
		}
		Assert.Equal("Result: Success\n" + _form.OuterXml, output);
	}

	[Fact]
	public async Task NothingToRevertLeavesTheAnswerFileUnchanged()
	{
		var output = await Run("q6");
		Assert.Equal("Result: Success\n" + _form.OuterXml, output);
	}

	[Fact]
	public async Task BlankIdFailsAndLeavesTheAnswerFileUnchanged()
	{
		var output = await Run("q1|");
		Assert.StartsWith("Result: Failure\nMessage: ", output);
		Assert.EndsWith("\n" + _form.OuterXml, output);
	}
}

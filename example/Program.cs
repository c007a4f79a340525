// Plays the host's part: creates the action, runs it on a form file and prints what it did.
using System.Xml;
using Intelledox.Controller;
using Intelledox.Data.Service;
using Intelledox.Extension.Action;
using Intelledox.Model;
using Intelledox.QAWizard;
using Design = Intelledox.QAWizard.Design;

public static class Program
{
	/// <summary>
	/// args[0] is the form file and args[1] the target ids; with fewer arguments the last line
	/// throws after the first two lines print.
	/// </summary>
	public static async Task Main(string[] args)
	{
		var action = new RevertToDefaultValueAction.RevertToDefaultValueAction();
		Console.WriteLine($"{action.ExtensionIdentity.Name}: SupportsRun {action.SupportsRun()}, SupportsUI {action.SupportsUI()}");
		Console.WriteLine("Input: " + action.GetAvailableInputs()[0].Name);
		Console.WriteLine(await Run(action, args[0], args[1]));
	}

	public static async Task<string> Run(ActionConnector action, string formFile, string targetIds)
	{
		var form = new XmlDocument();
		form.Load(formFile);
		var properties = new ActionProperties();
		var wizard = properties.Context.Wizard;
		// Each q element becomes one wizard question; a missing or malformed qid or type attribute
		// makes Parse throw and the whole run fails.
		foreach (XmlElement q in form.SelectNodes("//q"))
		{
			var group = new Design.GroupLogicQuestion { DefaultQuestionReference = Reference(q) };
			foreach (XmlElement a in q.SelectNodes("a"))
			{
				group.Answers.Add(new Design.GroupLogicAnswer { AnswerGuid = Guid.Parse(a.GetAttribute("aid")), DefaultQuestionReference = Reference(a) });
			}
			var type = Enum.Parse<Design.QuestionType.QuestionTypeEnum>(q.GetAttribute("type"));
			// Only GroupLogic keeps the group model and its answers; any other type gets a plain
			// model and the group built above is dropped.
			var model = type == Design.QuestionType.QuestionTypeEnum.GroupLogic ? group : new Design.Question();
			// An unknown or missing selection falls back to the enum's default, Checkbox, without
			// throwing.
			Enum.TryParse(q.GetAttribute("selection"), out SelectionType selection);
			model.QuestionTypeID = type;
			model.SelectionType = selection;
			model.DefaultValue = q.GetAttribute("default");
			wizard.Questions.Add(new Question { Id = q.GetAttribute("id"), QuestionGuid = Guid.Parse(q.GetAttribute("qid")), QuestionModel = model });
		}

		// The registered unit and the stored state let the action find the answer file through the
		// guids set on the context and workflow just below.
		var unit = new BusinessUnit { BusinessUnitGuid = Guid.NewGuid(), TenantKey = "example" };
		BusinessUnitController.Register(unit);
		var state = new TaskListState { TaskListStateId = Guid.NewGuid(), AnswerFileXml = form.OuterXml };
		new TaskListStateService().Update(state, unit.TenantKey);
		properties.Context.BusinessUnitGuid = unit.BusinessUnitGuid;
		wizard.Workflow.CurrentState.Id = Guid.NewGuid();
		wizard.Workflow.TaskListStateGuid = state.TaskListStateId;
		// The target ids, such as "q1" or "q1|", are passed as the value of the action's first
		// input.
		properties.ActionInputs.Add(new RoutingOption { ElementTypeId = action.GetAvailableInputs()[0].Id, OutputValue = targetIds });

		var result = await action.RunAsync(properties);
		// Reads the stored state back by id rather than using the local object; Single throws
		// unless exactly one state matches.
		var saved = new TaskListStateService().All().Single(s => s.TaskListStateId == state.TaskListStateId);
		// The output is the result line, then one "Message: " line per message in order, then the
		// stored answer file XML, all joined by newlines; the tests compare against this layout.
		return string.Join("\n", properties.Messages.Select(m => "Message: " + m).Prepend("Result: " + result.Result).Append(saved.AnswerFileXml));
	}

	/// <summary>
	/// A missing ref attribute gives Guid.Empty; a malformed one throws FormatException.
	/// </summary>
	private static Guid Reference(XmlElement element)
	{
		return element.HasAttribute("ref") ? Guid.Parse(element.GetAttribute("ref")) : Guid.Empty;
	}
}

// Stand-in for the host platform's API: only what the action and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Intelledox.Model;
using Intelledox.QAWizard;

namespace Intelledox.Extension.Action
{
	public abstract class ActionConnector
	{
		public abstract ExtensionIdentity ExtensionIdentity { get; protected set; }
		public abstract List<AvailableInput> GetAvailableInputs();
		public abstract Task<ActionResult> RunAsync(ActionProperties properties);
		public abstract bool SupportsRun();
		public abstract bool SupportsUI();
	}

	public class ExtensionIdentity
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	public class AvailableInput
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}

	public enum ActionResultType
	{
		Success,
		Failure
	}

	public class ActionResult
	{
		public ActionResultType Result { get; set; }
	}

	public class ActionProperties
	{
		public List<RoutingOption> ActionInputs { get; } = new List<RoutingOption>();
		public WizardContext Context { get; } = new WizardContext();
		public List<string> Messages { get; } = new List<string>();

		public void AddMessage(string message)
		{
			Messages.Add(message);
		}
	}
}

namespace Intelledox.Model
{
	public class RoutingOption
	{
		public Guid ElementTypeId { get; set; }
		public string OutputValue { get; set; }
	}

	public enum SelectionType
	{
		Checkbox,
		Dropdown
	}

	public class BusinessUnit
	{
		public Guid BusinessUnitGuid { get; set; }
		public string TenantKey { get; set; }
	}

	public class TaskListState
	{
		public Guid TaskListStateId { get; set; }
		public string AnswerFileXml { get; set; }
	}
}

namespace Intelledox.QAWizard
{
	public class Question
	{
		public string Id { get; set; }
		public Guid QuestionGuid { get; set; }
		public Design.Question QuestionModel { get; set; }
		public bool DefaultHasQuestionRef => Regex.IsMatch(QuestionModel.DefaultValue ?? "", @"q\d+");
	}

	public class Wizard
	{
		public List<Question> Questions { get; } = new List<Question>();
		public Workflow Workflow { get; } = new Workflow();

		public Question FindQuestion(string id, object page, object repeat)
		{
			return Questions.FirstOrDefault(q => q.Id == id);
		}
	}

	public class Workflow
	{
		public WorkflowState CurrentState { get; } = new WorkflowState();
		public Guid TaskListStateGuid { get; set; }
	}

	public class WorkflowState
	{
		public Guid Id { get; set; }
	}

	public class WizardContext
	{
		public Wizard Wizard { get; } = new Wizard();
		public Guid BusinessUnitGuid { get; set; }
	}
}

namespace Intelledox.QAWizard.Design
{
	public class QuestionType
	{
		public enum QuestionTypeEnum
		{
			Text,
			GroupLogic
		}
	}

	public class Question
	{
		public QuestionType.QuestionTypeEnum QuestionTypeID { get; set; }
		public SelectionType SelectionType { get; set; }
		public string DefaultValue { get; set; }
	}

	public class GroupLogicQuestion : Question
	{
		public Guid DefaultQuestionReference { get; set; }
		public List<GroupLogicAnswer> Answers { get; } = new List<GroupLogicAnswer>();
	}

	public class GroupLogicAnswer
	{
		public Guid AnswerGuid { get; set; }
		public Guid DefaultQuestionReference { get; set; }
	}
}

namespace Intelledox.Controller
{
	public static class BusinessUnitController
	{
		private static readonly Dictionary<Guid, BusinessUnit> _units = new Dictionary<Guid, BusinessUnit>();

		public static void Register(BusinessUnit unit)
		{
			_units[unit.BusinessUnitGuid] = unit;
		}

		public static BusinessUnit GetBusinessUnit(Guid businessUnitGuid)
		{
			return _units[businessUnitGuid];
		}
	}
}

namespace Intelledox.Data.Service
{
	public class TaskListStateService
	{
		private static readonly Dictionary<Guid, TaskListState> _states = new Dictionary<Guid, TaskListState>();

		public List<TaskListState> All()
		{
			return _states.Values.Select(Copy).ToList();
		}

		public void Update(TaskListState state, string tenantKey)
		{
			_states[state.TaskListStateId] = Copy(state);
		}

		private static TaskListState Copy(TaskListState state)
		{
			return new TaskListState { TaskListStateId = state.TaskListStateId, AnswerFileXml = state.AnswerFileXml };
		}
	}
}

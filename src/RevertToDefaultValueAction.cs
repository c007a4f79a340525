/*
 * Clears answers whose default values point at chosen questions, so those defaults can apply
 * again. RunAsync parses the input into question IDs and GUIDs. It scans every wizard question for
 * defaults that reference those IDs and collects whole questions or single group-logic answers to
 * remove. If any are found, it deletes the matching nodes from the current task list state's
 * answer file XML and saves that state back.
 */
using System;
using System.Collections.Generic;
using Intelledox.Extension.Action;
using Intelledox.QAWizard;
using Intelledox.QAWizard.Design;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml;
using Intelledox.Controller;
using Intelledox.Data.Service;
using System.Linq;

namespace RevertToDefaultValueAction
{
	/// <summary>
	/// Revert To Default Value.
	/// </summary>
	public class RevertToDefaultValueAction : ActionConnector
	{
		/// <summary>
		/// Gets the extension identity.
		/// </summary>
		/// <value>
		/// The extension identity.
		/// </value>
		public override ExtensionIdentity ExtensionIdentity { get; protected set; } = new ExtensionIdentity()
		{
			Id = new Guid("e09817c5-a310-4758-9b97-6f3903c16cc8"),
			Name = "Revert Default Value"
		};

		/// <summary>
		/// Input element that carries the pipe-separated list of target question IDs.
		/// </summary>
		private Guid _inputId_TargetQuestionIDs = new Guid("b47c48f8-09e2-4a08-ab27-97d0d6035b24");
		private string _inputName_TargetQuestionIDs = "Target Question IDs [q1|q2]";

		/// <summary>
		/// Gets the available inputs.
		/// </summary>
		/// <returns></returns>
		public override List<AvailableInput> GetAvailableInputs()
		{
			var inputs = new List<AvailableInput>();

			inputs.Add(new AvailableInput()
			{
				Id = _inputId_TargetQuestionIDs,
				Name = _inputName_TargetQuestionIDs
			});

			return inputs;
		}

		/// <summary>
		/// Runs the specified action.
		/// </summary>
		/// <param name="properties">The properties.</param>
		/// <returns></returns>
		public async override Task<ActionResult> RunAsync(ActionProperties properties)
		{
			ActionResult result = new ActionResult();
			result.Result = ActionResultType.Failure;

			try
			{
				// Keyed by question GUID for group-logic matching, with the numeric ID as the
				// value for matching parsed default references. A repeated ID in the input makes
				// Add throw, so the action reports Failure.
				var targetIdList = new Dictionary<Guid, int>();
				foreach (var input in properties.ActionInputs)
				{
					if (input.ElementTypeId == _inputId_TargetQuestionIDs)
					{
						foreach (var targetId in ((Intelledox.Model.RoutingOption)input).OutputValue.Split('|'))
						{
							// "q12" loses its leading q and parses to 12; any non-numeric part
							// throws into the catch.
							int qID = int.Parse(targetId.TrimStart('q'));
							Guid qGUID = properties.Context.Wizard.FindQuestion(qID.ToString(), null, null).QuestionGuid;
							targetIdList.Add(qGUID, qID);
						}
					}
				}

				// True marks a whole question node (qid) for removal; false marks a single answer
				// node (aid).
				var removeList = new Dictionary<Guid, bool>();
				//Loop each Question in the front end Wizard.  
				foreach (Intelledox.QAWizard.Question question in properties.Context.Wizard.Questions)
				{
					//Get Question Model from Properties.
					//This is a general Question Object, not specific question type object.
					Intelledox.QAWizard.Design.QuestionType.QuestionTypeEnum questionType = question.QuestionModel.QuestionTypeID;
					switch (questionType)
					{
						case Intelledox.QAWizard.Design.QuestionType.QuestionTypeEnum.GroupLogic:
							GroupLogicQuestion gq = (GroupLogicQuestion)question.QuestionModel;
							// A dropdown has one default reference for the whole question, so the
							// entire question's answer is cleared. Other selection types are
							// checked answer by answer.
							if (question.QuestionModel.SelectionType == Intelledox.Model.SelectionType.Dropdown)
							{
								if (targetIdList.ContainsKey(gq.DefaultQuestionReference))
								{
									if (!removeList.ContainsKey(question.QuestionGuid)) removeList.Add(question.QuestionGuid, true);
								}
								break;
							}
							else
							{ 
								foreach (GroupLogicAnswer a in gq.Answers)
								{
									if (targetIdList.ContainsKey(a.DefaultQuestionReference))
									{
										if (!removeList.ContainsKey(a.AnswerGuid)) removeList.Add(a.AnswerGuid, false);
									}
								}
							}
							break;

						default:
							//Any concrete types that does not match 
							//will be handled here.
							if (question.DefaultHasQuestionRef)
							{
								Regex qrefRegEx = new Regex(@"\d+");
								// Takes the first run of digits in the default value, so text
								// containing 12 gives 12; with no digits, int.Parse of an empty
								// match throws.
								int qrefId = int.Parse(qrefRegEx.Match(question.QuestionModel.DefaultValue).Value);
								if (targetIdList.ContainsValue(qrefId))
								{
									if (!removeList.ContainsKey(question.QuestionGuid)) removeList.Add(question.QuestionGuid, true);
								}
							}
							break;
					}
				}

				if(removeList.Count > 0)
				{
					Guid currentStateGuid = properties.Context.Wizard.Workflow.CurrentState.Id;
					TaskListStateService taskListStateDb = new TaskListStateService();
					Intelledox.Model.BusinessUnit businessUnit = BusinessUnitController.GetBusinessUnit(properties.Context.BusinessUnitGuid);

					// Single throws if the workflow's state GUID matches no stored state or
					// several.
					Intelledox.Model.TaskListState currentState = taskListStateDb.All().Single(s => s.TaskListStateId == properties.Context.Wizard.Workflow.TaskListStateGuid);

					XmlDocument answerFile = new XmlDocument();
					answerFile.LoadXml(currentState.AnswerFileXml);
					foreach(var removeQA in removeList)
					{
						string query = "";
						// SelectSingleNode removes only the first matching node for each GUID.
						if (removeQA.Value) query = string.Format("descendant::q[@qid='{0}']", removeQA.Key.ToString());
						else query = string.Format("descendant::a[@aid='{0}']", removeQA.Key.ToString());

						XmlNode n = answerFile.SelectSingleNode(query);
						if(n != null)
						{
							n.ParentNode.RemoveChild(n);
						}
					}
					// The edited XML replaces the stored answer file and is saved under the
					// business unit's tenant key.
					currentState.AnswerFileXml = answerFile.OuterXml;
					taskListStateDb.Update(currentState, businessUnit.TenantKey);
				}

				// Success is also reported when nothing matched and the stored state was left
				// untouched.
				result.Result = ActionResultType.Success;
			}
			catch (Exception ex)
			{
				// Any exception becomes a message on the action, and the result stays Failure.
				properties.AddMessage(ex.Message);
				result.Result = ActionResultType.Failure;
			}

			return result;
		}

		/// <summary>
		/// Determines whether this instance [can run non interactive]
		/// </summary>
		/// <returns></returns>
		public override bool SupportsRun()
		{
			return true;
		}

		/// <summary>
		/// Determines whether this instance [has UI].
		/// </summary>
		/// <returns></returns>
		public override bool SupportsUI()
		{
			return false;
		}
	}
}

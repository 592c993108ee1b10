/*
 * Checks the status of the user's payment transactions with the backend until each one finishes.
 * One instance is kept. On the login event or TransactionCompleted it fetches the user's
 * transactions and creates a TransactionConsultant for each. Each consultant runs a repeating task
 * on the shared queue that asks for the status until it is 1 or negative, or the user logs out.
 * Status 1 adds the amount to credits if the stored status was different. A final status shows a
 * popup whose accept action notifies the backend.
 */
using System;
using CyteTec.Concurrent;
using UnityEngine;
using System.Collections.Generic;

public class TransactionChecker : MonoBehaviour {
	/// <summary>
	/// Passed to every consultant's loop together with periodMilliseconds.
	/// </summary>
	public int repetitions;
	public int periodMilliseconds = 1000;
	private static TransactionChecker _instance = null;
	
	TaskQueue checkerQueue;
	
	public static TransactionChecker Instance { 
		get { 
			return _instance; 
		} 
		private set {
			_instance = value;
		}
	}
	
	public void onLogIn(object sender, EventArgs args) {
		this.CheckForTransactions();
	}
	
	public void TransactionCompleted() {
		this.CheckForTransactions();
	}
	
	void Awake(){
		if(_instance == null){
			_instance = this;
		} else if(_instance != this){
			Destroy(this.gameObject);
		}
	}
	
	void Start() {
		Account.onLoggedIn += this.onLogIn;
		// Consultants run their loops on the task queue taken from the persistent object's
		// "CheckersQueue" component.
		this.checkerQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("CheckersQueue").taskQueue;
	}
	
	public void AddTransaction(string transactionId, int status = 0) {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("transactionId", transactionId);
		parameters.Add("userId", Account.instance.useridInt);
		// The consultant is not stored here. The onLoggedOut subscription and its loop delegates
		// keep references to it.
		new TransactionConsultant(
			this.checkerQueue, 
			parameters, 
			this.repetitions,
			this.periodMilliseconds,
			status);
	}
	
	protected void CheckForTransactions() {
		BackendMethods.ConsultTransactions(
			Account.instance.useridInt,
			delegate (bool ok, BackendResponse message) {
				if(ok) {
					List <object> transactions = (List <object>)message.Response["transactions"];
					foreach(object transaction in transactions){
						Dictionary <string, object> transactionChecked = (Dictionary <string, object>)transaction;
						string transactionId = (string)transactionChecked["id"];
						// The status known to the backend goes to the consultant, so a transaction
						// already at 1 is not credited again.
						int status = (int)transactionChecked["status"];
						this.AddTransaction(transactionId, status);
					}
				} else {
					Debug.LogError(Backend.instance.lastError);
				}
			});
	}
	
	class TransactionConsultant {
		private string transactionId;
		private int userId;
		private int status;
		/// <summary>
		/// doLoop ends the polling for good. doWork is what DoCondition reports, and it stays false
		/// while a request is in flight.
		/// </summary>
		private bool doLoop;
		private bool doWork;
		private bool addAmount;
		
		private UTaskActionAutoLoop uAutoLoop;
		
		public TransactionConsultant(TaskQueue taskQueue, Dictionary <string, object> parameters, 
		int repetitions = 0, long periodMilliseconds = 0 ,int status = 0) {
			Account.instance.onLoggedOut += this.OnLoggedOut;
	            
            this.transactionId = (string)parameters["transactionId"];
            this.userId = (int)parameters["userId"];
            this.status = status;
			this.doLoop = true;
			this.doWork = true;
			this.addAmount = this.addAmount;
            TaskActionAutoLoop loop = new TaskActionAutoLoop(
                taskQueue,
                new TaskAction(this.ConsultTransaction),
                repetitions,
                periodMilliseconds,
                null,
                this.LoopCondition,
                this.DoCondition);
			// Wraps the loop in a component under the persistent object so it outlives scene
			// changes.
			uAutoLoop = UTaskActionAutoLoop.NewInsance(loop);
			uAutoLoop.transform.parent = PerpetuousObjectBehaviour.Instance.transform;
		}
		
		private void ConsultTransaction(Dictionary <string, object> parameters) {
			// Cleared before the request. The callback sets it back to true only when the
			// transaction is still pending.
			doWork = false;
			Backend backend = Backend.instance;
			backend.InvokeBackend(new Dictionary <string, string>{{"action", "ConsultTransaction"},
							{"transactionId",transactionId}, {"userId", userId.ToString()}}, 
			delegate(BackendResponse result) {
				string title = null, message = null;
			   	if(result.Result) {
					Dictionary <string, object> transaction = result.Response;
					if(transaction.ContainsKey("status")) {
						int newStatus = (int)transaction["status"];
						float amount = (float)transaction["amount"];
						// Status 1 means completed and a negative status means failed. Any other
						// value keeps polling.
						if(newStatus == 1 || newStatus <0) {
			                doLoop = false;
							if(newStatus == 1) {
								// Credits only when the status changes to 1. A consultant created
								// with status 0 that gets 1 and amount 250.0 adds 250 credits.
								if(status != newStatus) {
									Account.instance.Credits += (int)amount;
								}
								title = "success";
								message = CyteTec.Localization.Localization.Localize("buy_toros_ok");
							} else {
								title = "worker";
								message = CyteTec.Localization.Localization.Localize("Transaction {0}, error {1}", 
														transactionId, newStatus);
							}
						}
			        }
		   		}
				// A title is set only for a final status, so both flags stop the loop. Otherwise
				// the next iteration may consult again.
				if(title != null) {
					doLoop = false;
					doWork = false;
					MessagePopupBehaviour.instance.ShowTask(title, message, 
						new CyteTec.Concurrent.TaskAction(
							delegate (Dictionary <string, object> parametersNotification) {
			                	BackendMethods.NotifyTransaction(userId, transactionId);
						}), "Aceptar");
				} else {
					doWork = true;
				}
				// Called on every path so the loop can go on to its next step.
				uAutoLoop.autoLoop.Finished();
		   });
   		}
		
		private bool LoopCondition() {
			return doLoop;
		}
		
		private bool DoCondition() {
			return doWork;
		}
		
		private void OnLoggedOut(object sender, EventArgs args) {
			// Stops polling after logout. doWork is left as it is.
			doLoop = false;
		}
	}
}

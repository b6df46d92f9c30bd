/*
 * Builds and animates a question screen: AssignQuestion fills the label, creates one grid per
 * three answers with one choice object per answer, then runs an AnimateIn chain. Each AnimateIn
 * overload plays the header tweens one after another (display name, the mocash button, follower
 * button, question), then the base sequence, then the report button, and AnimateOut runs them in
 * reverse. The animating flag is true for the whole chain and is polled by WaitForAnimationEnd.
 * The callback AnimateOut destroys what AssignQuestion created and clears isInitialized, so the
 * next AssignQuestion sets up the tweens again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class QAController : SelectableGroup, ITweenableGroup {

	private QuestionModel question;

	[SerializeField]
	private Text questionLabel;
	[SerializeField]
	private TweenRectScale tweenQuestion;
	[SerializeField]
	private TweenRectPosition mocashButton;
	[SerializeField]
	private TweenRectPosition follwerButton;
	[SerializeField]
	private TweenRectPosition displayName;
    [SerializeField]
    private TweenRectPosition reportBtn;
	[SerializeField]
	private ScrollRect scroller;
	[SerializeField]
	private RectTransform panel;
	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private GameObject choicesGridPrefab;
	[SerializeField]
	private GameObject choicePrefab;
	[SerializeField]
	private Scrollbar scrollBar;

	public TweenRectScale repeatButton;

	/// <summary>
	/// Filled by AssignQuestion; groupChoices and answerControllers are emptied only by the
	/// callback AnimateOut.
	/// </summary>
	List<AnswerModel> answers = new List<AnswerModel>();
	List<GridLayoutGroup> groupChoices = new List<GridLayoutGroup>();
	List<AnswerController> answerControllers = new List<AnswerController>();

	/// <summary>
	/// Set once the first three answers are wired as tweenables and the selectables are gathered,
	/// so a replayed AnimateIn only resets those tweens.
	/// </summary>
	bool isInitialized = false;
	/// <summary>
	/// Captured in Awake and restored by AnimateOut(callback), so each question starts from the
	/// panel's scene position.
	/// </summary>
	Vector3 defaultScrollPosition;

	protected override void Awake(){
		base.Awake ();
		defaultScrollPosition = panel.localPosition;
	}

    /// <summary>
    /// Gathers every Selectable under each non-null tweenable, which after AnimateIn(callback) are
    /// the first three answers, then adds the mocash button's Selectable last.
    /// </summary>
    public override void AssignSelectableItems()
    {
        List<Selectable> selectable = new List<Selectable>();
        foreach (BaseTweenable t in tweenable)
        {
            if (t != null)
            {
                Selectable[] sels = t.GetComponentsInChildren<Selectable>();
                if (sels.Length > 0)
                {
                    for (int i = 0; i < sels.Length; i++)
                    {
                        selectable.Add(sels[i]);
                    }
                }
            }
        }

        selectable.Add(mocashButton.GetComponent<Selectable>());
        selectableObjects = selectable.ToArray();
        objectCount = selectableObjects.Length;
    }

	/// <summary>
	/// After the base enabling, the mocash button stays non-interactable until the current user's
	/// tutorial is done.
	/// </summary>
	public override void EnableObjects()
	{
		
		base.EnableObjects();

		if (!AskSteve.User.current.is_tutorial_done) {
			mocashButton.GetComponent<Button> ().interactable = false;
		} else {
			mocashButton.GetComponent<Button> ().interactable = true;
		}

	}

	//scroll
	public void SetScrollVal(){
		scrollBar.value = 1;
	}

	/// <summary>
	/// Polls each frame until the AnimateIn chain clears animating, then snaps the scrollbar to 1.
	/// </summary>
	private IEnumerator WaitForAnimationEnd()
	{
		while (animating) {
			yield return new WaitForEndOfFrame ();
		}

		SetScrollVal ();
		StopCoroutine ("WaitForAnimationEnd");
	}

	/// <summary>
	/// Logs the label's character count, the figure AssignQuestion compares against 163.
	/// </summary>
	[ContextMenu("CountCharacters")]
	public void CountCharacters(){

		Debug.Log (questionLabel.text.ToCharArray().Length+"");
	}

	public void AssignQuestion(QuestionModel question, System.Action calbback){

		this.question = question;
		questionLabel.text = question.question;
		questionLabel.rectTransform.anchoredPosition = new Vector2 (7.700012f, 0);

		// The scrollbar shows only for non-empty text longer than 163 characters.
		if (!string.IsNullOrEmpty(questionLabel.text)) {
			if (questionLabel.text.ToCharArray ().Length > 163) {
				scrollBar.gameObject.SetActive (true);
			} else {
				scrollBar.gameObject.SetActive (false);
			}
		} else {
			scrollBar.gameObject.SetActive (false);
		}

		answers = question.answers;
		int answersCount = answers.Count;

		// Holds at most three tweenables, one per visible answer; zero answers still gets one
		// slot.
		tweenable = new BaseTweenable[Mathf.Clamp(answersCount, 1, 3)];

		// Rounds up to whole groups of three: 7 answers gives extra 1 and 7 / 3 = 2, so 3 grids.
		int extra = answersCount % 3;
		int groupCount = extra <= 0 ? answersCount / 3 : answersCount / 3 + 1;

		int count = 0;
		int index = 0;

		Debug.Log ("groupCount:" + groupCount);
		Debug.Log ("answers Count:" + answersCount);

		//Create Gridlayout
		for (int i = 0; i < groupCount; i++) {
			GameObject choiceGridGO = Instantiate (choicesGridPrefab);
			GridLayoutGroup choiceGridGroup = choiceGridGO.GetComponent<GridLayoutGroup> ();
			choiceGridGroup.GetComponent<RectTransform>().SetParent (panel, true);
			choiceGridGroup.transform.localScale = Vector3.one;
			choiceGridGroup.transform.localPosition = Vector3.zero;
			groupChoices.Add (choiceGridGroup);
		}
		// Each answer gets the letter at its own index, so answer 0 is A and answer 2 is C.
		char[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray ();
		for (int i = 0; i < answersCount; i++) {

			GameObject choiceGO = Instantiate (choicePrefab);
			AnswerController controller = choiceGO.GetComponent<AnswerController> ();
			choiceGO.transform.SetParent (groupChoices [index].transform, true);
			choiceGO.transform.localScale = Vector3.one;
			choiceGO.transform.localPosition = Vector3.zero;

			controller.SetAnswer (answers [i],question, letters[i].ToString());

			answerControllers.Add (controller);

			// Moves to the next grid after every third answer: answers 0 to 2 go in grid 0, 3 to 5
			// in grid 1, 6 in grid 2.
			count++;
			if (count == 3) {
				count = 0;
				index++;
			}

		}

		// Hidden until AnimateIn(callback) sets alpha to 1 after the header tweens finish.
		canvasGroup.alpha = 0;

		AnimateIn (calbback);
		// Started by name so WaitForAnimationEnd can stop itself with StopCoroutine.
		StartCoroutine ("WaitForAnimationEnd");


	}

	public void AnimateIn(){

		animating = true;

		displayName.Play (() => {
			mocashButton.Play (() => {
				follwerButton.Play (() => {
					tweenQuestion.Play (() => {
						PlaySequence (()=>{
                            reportBtn.Play();
                            animating = false;
						});
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		},"oncomplete");
	}

	/// <summary>
	/// Runs the full entrance and calls callbback only after the report button tween completes.
	/// </summary>
	public void AnimateIn(System.Action callbback){
		animating = true;

		displayName.Play (() => {
			mocashButton.Play (() => {
				follwerButton.Play (() => {
					tweenQuestion.Play (() => {
						// Layouts are disabled and every grid after the first is hidden while the
						// answers slide in.
						for (int i = 0; i < groupChoices.Count; i++) {
							groupChoices [i].enabled = false;
							if (i > 0) {
								groupChoices [i].gameObject.SetActive (false);
							}
						}

						for (int i = 0; i < answerControllers.Count; i++) {
							// Only the first three answers animate: each slides from x 1500 to x
							// 344.5, keeping its current y and z.
							if (i < 3) {
								if (!isInitialized) {
									Vector3 position = answerControllers [i].GetComponent<RectTransform> ().localPosition;
									answerControllers [i].SetFrom (new Vector3 (1500f, position.y, position.z));
									answerControllers [i].SetTo (new Vector3 (344.5f, position.y, position.z));
									tweenable [i] = answerControllers [i];
								}
								tweenable [i].ResetTweener ();
							}
							if (!isInitialized) {
								answerControllers [i].ChangeSiblingIndex (answerControllers [i].transform.GetSiblingIndex ());
							}
						}

						if (!isInitialized) {
							AssignSelectableItems ();
							isInitialized = true;
						}

						DisableObjects ();
						canvasGroup.alpha = 1;

						// PlaySequence plays the tweenables filled above.
						PlaySequence (()=>{
							reportBtn.Play (() => {
								// Turns the layouts back on and shows every grid, then re-enables
								// input and hands control to callbback.
								for (int i = 0; i < groupChoices.Count; i++) {
									groupChoices [i].enabled = true;
									if (i > 0) {
										groupChoices [i].gameObject.SetActive (true);
									}
								}
								for (int i = 0; i < answerControllers.Count; i++) {
									answerControllers [i].SetScrollVal ();
								}
								animating = false;
								EnableObjects ();
								callbback.Invoke ();
							},"oncomplete");
						});
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		},"oncomplete");
	}

	/// <summary>
	/// onstart chooses whether callbback fires when the report button tween starts or when it
	/// completes; animating clears right after that tween is started.
	/// </summary>
	public void AnimateIn(System.Action callbback, bool onstart){
		animating = true;

		displayName.Play (() => {
			mocashButton.Play (() => {
				follwerButton.Play (() => {
					tweenQuestion.Play (() => {
						PlaySequence (()=>{
                            reportBtn.Play(callbback, !onstart ? "oncomplete": "onstart");
							for (int i = 0; i < answerControllers.Count; i++) {
								answerControllers [i].SetScrollVal ();
							}
							animating = false;
						},false);
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		},"oncomplete");
	}

	/// <summary>
	/// Plays the entrance in reverse order: sequence, question, display name, mocash, follower,
	/// then report.
	/// </summary>
	public void AnimateOut(){
		animating = true;
		PlaySequenceReverse (()=>{
			tweenQuestion.PlayReverse(()=>{
				displayName.PlayReverse (() => {
					mocashButton.PlayReverse (() => {
						follwerButton.PlayReverse (() => {
                            reportBtn.PlayReverse();
							animating = false;
						},"oncomplete");
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		});
	}

	public void AnimateOut(System.Action callbback){
		animating = true;

		// Input is disabled, the panel is reset, and extra grids are hidden before the reverse
		// tweens begin.
		DisableObjects ();

		panel.localPosition = defaultScrollPosition;

		for (int i = 0; i < groupChoices.Count; i++) {
			groupChoices [i].enabled = false;
			if (i > 0) {
				groupChoices [i].gameObject.SetActive (false);
			}
		}

		PlaySequenceReverse (()=>{
			tweenQuestion.PlayReverse(()=>{
				displayName.PlayReverse (() => {
					mocashButton.PlayReverse (() => {
						follwerButton.PlayReverse (() => {
                            reportBtn.PlayReverse(()=>{
								// Destroys every created answer and grid and resets isInitialized,
								// so the next AssignQuestion rebuilds them from scratch.
								canvasGroup.alpha = 0;
								foreach(AnswerController child in answerControllers){
									Destroy (child.gameObject);
								}

								foreach(GridLayoutGroup choice in groupChoices){
									Destroy (choice.gameObject);
								}

								groupChoices.Clear ();
								answerControllers.Clear ();
								isInitialized = false;

								animating = false;

								callbback.Invoke();
							},"oncomplete");
						},"oncomplete");
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		});
	}


	/// <summary>
	/// Same reverse order as above, with callbback tied to the start or completion of the report
	/// button tween, as onstart selects.
	/// </summary>
	public void AnimateOut(System.Action callbback, bool onstart){
		animating = true;

		PlaySequenceReverse (()=>{
			tweenQuestion.PlayReverse(()=>{
				displayName.PlayReverse (() => {
					mocashButton.PlayReverse (() => {
						follwerButton.PlayReverse (() => {
                            reportBtn.PlayReverse(callbback, !onstart ? "oncomplete": "onstart");

							animating = false;
						},"oncomplete");
					},"oncomplete");
				},"oncomplete");
			},"oncomplete");
		},false);
	}

}

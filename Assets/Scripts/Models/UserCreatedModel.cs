/*
 * Pairs a list of QuestionModel with Paginate paging data; both start null until assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserCreatedModel {
	public List<QuestionModel> listQuestionModel;
	public Paginate paginate;

	public UserCreatedModel()
	{
		this.listQuestionModel = null;
		this.paginate = null;
	}
}

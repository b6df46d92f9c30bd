using UnityEngine;
using System.Collections.Generic;
using System;

//Model
[Serializable]
public class AnswerModel{
	public int id;
	public string answer;
	public int points;
	public string createdAt;
	public string updatedAt;
	public AnswerModel(){
		id = 0;
		answer = null;
		points = 0;
		createdAt = null;
		updatedAt = null;
	}
}


public class AnswerResponseModel{

	public int questionId;
	public int total;
	public List<AnswerStatisticsModel> statistics;
	public AnswerUserHasAnsweredModel userHasAnswered;
	public int mocashBonus;
	public AnswerResponseModel(){
		questionId = 0;
		total = 0;
		statistics = null;	
		userHasAnswered = null;
		mocashBonus = 0;
	}
}


public class AnswerStatisticsModel{

	public int answerId;
	public string answer;
	public int points;
	public int total;
	public float percent;
	public AnswerStatisticsModel(){
		answerId = 0;
		answer = null;
		points = 0;
		total = 0;
		percent = 0.0f;
	}

	public AnswerStatisticsModel(int answerId,string answer, int points, int total, float percent){
		this.answerId=answerId;
		this.answer=answer;
		this.points = points;
		this.total = total;
		this.percent = percent;
	}
}

public class AnswerUserHasAnsweredModel{
	public int answerId;
	public string answer;
	public int points;
	public int total;
	public float percent;
	public AnswerUserHasAnsweredModel(){
		answerId = 0;
		answer = null;
		points = 0;
		total = 0;
		percent = 0.0f;
	}

}

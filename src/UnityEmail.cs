/*
 * Email stubs: SendEmail only logs the subject, body and recipient, CanSendEmail returns false,
 * and IsValidEmail checks an address against a regular expression.
 */
using UnityEngine;

public class UnityEmail
{

	public static void SendEmail(string subject, string body, string to) 
	{
		//目前不知道直接调用系统邮箱的方法
        Debug.Log("SendEmail:" + subject + " " + body + " to:" + to);
	} 

	//目前不知道判断是否可以发送邮件的方法
	public static bool CanSendEmail()
	{
		return false; 
	}

#pragma warning disable  
    //检查输入的email地址是否为合法
    public static bool IsValidEmail(string email)
    {
        string Pattern = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        return System.Text.RegularExpressions.Regex.IsMatch(email, Pattern);
    }
	#pragma warning restore  

}

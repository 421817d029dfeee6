/*
 * Bundles three delegates for the success, failure and cancel outcomes; the constructor stores
 * each one as given, null included.
 */
using System;


public class FacebookCallback
{
    public Action SuccessCallback;
    public Action FailCallback;
    public Action CancelCallback;
    public FacebookCallback(Action success, Action fail, Action cancel)
    {
        this.SuccessCallback = success;
        this.FailCallback = fail;
        this.CancelCallback = cancel;
    }
};

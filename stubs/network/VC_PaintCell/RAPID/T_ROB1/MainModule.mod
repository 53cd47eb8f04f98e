MODULE MainModule
    CONST robtarget pHome := [[500,0,600],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]];
    PERS num nCount := 0;
    PERS num nSpeeds{3} := [100,200,300];
    LOCAL CONST string sCell := "paint";
    VAR bool bBusy := FALSE;

    PROC main()
        VAR num nStep := 0;
        MoveTo pHome, 100;
    ENDPROC

    PROC MoveTo(robtarget pTarget, num nSpeed, \switch Fine)
        ! moves to the target
    ENDPROC

    LOCAL FUNC num Twice(num nValue)
        RETURN nValue * 2;
    ENDFUNC
ENDMODULE

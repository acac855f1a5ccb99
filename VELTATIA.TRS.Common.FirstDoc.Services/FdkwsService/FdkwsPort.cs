namespace VELTATIA.TRS.Common.FirstDoc.Services.FdkwsService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FdkwsService.FdkwsPort")]
    public interface FdkwsPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetFdkViewQueryResponse> FdkGetFdkViewQueryAsync(FdkGetFdkViewQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkReportManagerGetReportsResponse FdkReportManagerGetReports(FdkReportManagerGetReportsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkReportManagerGetReportsResponse> FdkReportManagerGetReportsAsync(FdkReportManagerGetReportsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAllProductsResponse FdkGetAllProducts(FdkGetAllProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAllProductsResponse> FdkGetAllProductsAsync(FdkGetAllProductsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductClinicalDataResponse FdkGetProductClinicalData(FdkGetProductClinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductClinicalDataResponse> FdkGetProductClinicalDataAsync(FdkGetProductClinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductNonclinicalDataResponse FdkGetProductNonclinicalData(FdkGetProductNonclinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductNonclinicalDataResponse> FdkGetProductNonclinicalDataAsync(FdkGetProductNonclinicalDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductQualityDataResponse FdkGetProductQualityData(FdkGetProductQualityDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductQualityDataResponse> FdkGetProductQualityDataAsync(FdkGetProductQualityDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetProductRegulatoryDataResponse FdkGetProductRegulatoryData(FdkGetProductRegulatoryDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetProductRegulatoryDataResponse> FdkGetProductRegulatoryDataAsync(FdkGetProductRegulatoryDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        fdkRegisterInterestGetStateInfoForDocumentAndUserResponse fdkRegisterInterestGetStateInfoForDocumentAndUser(fdkRegisterInterestGetStateInfoForDocumentAndUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<fdkRegisterInterestGetStateInfoForDocumentAndUserResponse> fdkRegisterInterestGetStateInfoForDocumentAndUserAsync(fdkRegisterInterestGetStateInfoForDocumentAndUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkComputeViewPathResponse FdkComputeViewPath(FdkComputeViewPathRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkComputeViewPathResponse> FdkComputeViewPathAsync(FdkComputeViewPathRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetLicensedOptionsResponse FdkGetLicensedOptions(FdkGetLicensedOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetLicensedOptionsResponse> FdkGetLicensedOptionsAsync(FdkGetLicensedOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkComputeTrsViewerPathResponse FdkComputeTrsViewerPath(FdkComputeTrsViewerPathRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkComputeTrsViewerPathResponse> FdkComputeTrsViewerPathAsync(FdkComputeTrsViewerPathRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetUserSourceListResponse FdkGetUserSourceList(FdkGetUserSourceListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetUserSourceListResponse> FdkGetUserSourceListAsync(FdkGetUserSourceListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetUsersInGroupResponse FdkGetUsersInGroup(FdkGetUsersInGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetUsersInGroupResponse> FdkGetUsersInGroupAsync(FdkGetUsersInGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAllGroupsResponse FdkGetAllGroups(FdkGetAllGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAllGroupsResponse> FdkGetAllGroupsAsync(FdkGetAllGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSearchACLsResponse FdkSearchACLs(FdkSearchACLsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSearchACLsResponse> FdkSearchACLsAsync(FdkSearchACLsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetSubFoldersResponse FdkGetSubFolders(FdkGetSubFoldersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetSubFoldersResponse> FdkGetSubFoldersAsync(FdkGetSubFoldersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetSubObjectsResponse FdkGetSubObjects(FdkGetSubObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetSubObjectsResponse> FdkGetSubObjectsAsync(FdkGetSubObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetIsFolderResponse FdkGetIsFolder(FdkGetIsFolderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetIsFolderResponse> FdkGetIsFolderAsync(FdkGetIsFolderRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetIsGroupResponse FdkGetIsGroup(FdkGetIsGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetIsGroupResponse> FdkGetIsGroupAsync(FdkGetIsGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunSingleUserReportResponse FdkRunSingleUserReport(FdkRunSingleUserReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunSingleUserReportResponse> FdkRunSingleUserReportAsync(FdkRunSingleUserReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunUserAuditTrailReportResponse FdkRunUserAuditTrailReport(FdkRunUserAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunUserAuditTrailReportResponse> FdkRunUserAuditTrailReportAsync(FdkRunUserAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunAllUsersReportResponse FdkRunAllUsersReport(FdkRunAllUsersReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunAllUsersReportResponse> FdkRunAllUsersReportAsync(FdkRunAllUsersReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunSingleGroupReportResponse FdkRunSingleGroupReport(FdkRunSingleGroupReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunSingleGroupReportResponse> FdkRunSingleGroupReportAsync(FdkRunSingleGroupReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunGroupAuditTrailReportResponse FdkRunGroupAuditTrailReport(FdkRunGroupAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunGroupAuditTrailReportResponse> FdkRunGroupAuditTrailReportAsync(FdkRunGroupAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunAllMainGroupsReportResponse FdkRunAllMainGroupsReport(FdkRunAllMainGroupsReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunAllMainGroupsReportResponse> FdkRunAllMainGroupsReportAsync(FdkRunAllMainGroupsReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunAllSubGroupsReportResponse FdkRunAllSubGroupsReport(FdkRunAllSubGroupsReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunAllSubGroupsReportResponse> FdkRunAllSubGroupsReportAsync(FdkRunAllSubGroupsReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRunFailedLogonReportResponse FdkRunFailedLogonReport(FdkRunFailedLogonReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRunFailedLogonReportResponse> FdkRunFailedLogonReportAsync(FdkRunFailedLogonReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetGroupsOwnedByUserResponse FdkGetGroupsOwnedByUser(FdkGetGroupsOwnedByUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetGroupsOwnedByUserResponse> FdkGetGroupsOwnedByUserAsync(FdkGetGroupsOwnedByUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeUserStateResponse FdkChangeUserState(FdkChangeUserStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeUserStateResponse> FdkChangeUserStateAsync(FdkChangeUserStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeGroupStateResponse FdkChangeGroupState(FdkChangeGroupStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeGroupStateResponse> FdkChangeGroupStateAsync(FdkChangeGroupStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintGetPrintModelResponse> FdkPrintGetPrintModelAsync(FdkPrintGetPrintModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintUpdateModelResponse FdkPrintUpdateModel(FdkPrintUpdateModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintUpdateModelResponse> FdkPrintUpdateModelAsync(FdkPrintUpdateModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintGetPrintSummariesResponse FdkPrintGetPrintSummaries(FdkPrintGetPrintSummariesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintGetPrintSummariesResponse> FdkPrintGetPrintSummariesAsync(FdkPrintGetPrintSummariesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintGetRecipientQueriesResponse FdkPrintGetRecipientQueries(FdkPrintGetRecipientQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintGetRecipientQueriesResponse> FdkPrintGetRecipientQueriesAsync(FdkPrintGetRecipientQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintGetAvailablePrintRecipientsFromQueryResponse FdkPrintGetAvailablePrintRecipientsFromQuery(FdkPrintGetAvailablePrintRecipientsFromQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromQueryResponse> FdkPrintGetAvailablePrintRecipientsFromQueryAsync(FdkPrintGetAvailablePrintRecipientsFromQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintExpandRecipientGroupResponse FdkPrintExpandRecipientGroup(FdkPrintExpandRecipientGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupResponse> FdkPrintExpandRecipientGroupAsync(FdkPrintExpandRecipientGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse FdkPrintGetAvailablePrintRecipientsFromFilteredQuery(FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintGetAvailablePrintRecipientsFromFilteredQueryResponse> FdkPrintGetAvailablePrintRecipientsFromFilteredQueryAsync(FdkPrintGetAvailablePrintRecipientsFromFilteredQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintExpandRecipientGroupFilteredResponse FdkPrintExpandRecipientGroupFiltered(FdkPrintExpandRecipientGroupFilteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintExpandRecipientGroupFilteredResponse> FdkPrintExpandRecipientGroupFilteredAsync(FdkPrintExpandRecipientGroupFilteredRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintSearchPrintersResponse FdkPrintSearchPrinters(FdkPrintSearchPrintersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintSearchPrintersResponse> FdkPrintSearchPrintersAsync(FdkPrintSearchPrintersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCreateUserResponse FdkCreateUser(FdkCreateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCreateUserResponse> FdkCreateUserAsync(FdkCreateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkFetchUserResponse FdkFetchUser(FdkFetchUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkFetchUserResponse> FdkFetchUserAsync(FdkFetchUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkUpdateUserResponse FdkUpdateUser(FdkUpdateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkUpdateUserResponse> FdkUpdateUserAsync(FdkUpdateUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCreateGroupResponse FdkCreateGroup(FdkCreateGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCreateGroupResponse> FdkCreateGroupAsync(FdkCreateGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkFetchGroupResponse FdkFetchGroup(FdkFetchGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkFetchGroupResponse> FdkFetchGroupAsync(FdkFetchGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkUpdateGroupResponse FdkUpdateGroup(FdkUpdateGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkUpdateGroupResponse> FdkUpdateGroupAsync(FdkUpdateGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSearchUsersResponse FdkSearchUsers(FdkSearchUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSearchUsersResponse> FdkSearchUsersAsync(FdkSearchUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSearchUsersAndGroupsResponse FdkSearchUsersAndGroups(FdkSearchUsersAndGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSearchUsersAndGroupsResponse> FdkSearchUsersAndGroupsAsync(FdkSearchUsersAndGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSearchGroupsResponse FdkSearchGroups(FdkSearchGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSearchGroupsResponse> FdkSearchGroupsAsync(FdkSearchGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintDeleteRelationshipDefinitionResponse FdkDictMaintDeleteRelationshipDefinition(FdkDictMaintDeleteRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipDefinitionResponse> FdkDictMaintDeleteRelationshipDefinitionAsync(FdkDictMaintDeleteRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintDeleteRelationshipEntryResponse FdkDictMaintDeleteRelationshipEntry(FdkDictMaintDeleteRelationshipEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintDeleteRelationshipEntryResponse> FdkDictMaintDeleteRelationshipEntryAsync(FdkDictMaintDeleteRelationshipEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetRelationshipDefinitionsResponse FdkDictMaintGetRelationshipDefinitions(FdkDictMaintGetRelationshipDefinitionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetRelationshipDefinitionsResponse> FdkDictMaintGetRelationshipDefinitionsAsync(FdkDictMaintGetRelationshipDefinitionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetRelationshipEntriesResponse FdkDictMaintGetRelationshipEntries(FdkDictMaintGetRelationshipEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetRelationshipEntriesResponse> FdkDictMaintGetRelationshipEntriesAsync(FdkDictMaintGetRelationshipEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetRelatedRelationshipEntriesResponse FdkDictMaintGetRelatedRelationshipEntries(FdkDictMaintGetRelatedRelationshipEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetRelatedRelationshipEntriesResponse> FdkDictMaintGetRelatedRelationshipEntriesAsync(FdkDictMaintGetRelatedRelationshipEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintUpdateRelationshipDefinitionResponse FdkDictMaintUpdateRelationshipDefinition(FdkDictMaintUpdateRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintUpdateRelationshipDefinitionResponse> FdkDictMaintUpdateRelationshipDefinitionAsync(FdkDictMaintUpdateRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintIsDictMaintDeleteAdminUserResponse FdkDictMaintIsDictMaintDeleteAdminUser(FdkDictMaintIsDictMaintDeleteAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintIsDictMaintDeleteAdminUserResponse> FdkDictMaintIsDictMaintDeleteAdminUserAsync(FdkDictMaintIsDictMaintDeleteAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintIsDictMaintAdminUserResponse FdkDictMaintIsDictMaintAdminUser(FdkDictMaintIsDictMaintAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintIsDictMaintAdminUserResponse> FdkDictMaintIsDictMaintAdminUserAsync(FdkDictMaintIsDictMaintAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetInitUserQueriesResponse FdkDictMaintGetInitUserQueries(FdkDictMaintGetInitUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetInitUserQueriesResponse> FdkDictMaintGetInitUserQueriesAsync(FdkDictMaintGetInitUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintExpandGroupResponse FdkDictMaintExpandGroup(FdkDictMaintExpandGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintExpandGroupResponse> FdkDictMaintExpandGroupAsync(FdkDictMaintExpandGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintIsDictionaryAdminUserResponse FdkDictMaintIsDictionaryAdminUser(FdkDictMaintIsDictionaryAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintIsDictionaryAdminUserResponse> FdkDictMaintIsDictionaryAdminUserAsync(FdkDictMaintIsDictionaryAdminUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetDictionaryAdminUsersResponse FdkDictMaintGetDictionaryAdminUsers(FdkDictMaintGetDictionaryAdminUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryAdminUsersResponse> FdkDictMaintGetDictionaryAdminUsersAsync(FdkDictMaintGetDictionaryAdminUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintUpdateDictionaryAdminUsersResponse FdkDictMaintUpdateDictionaryAdminUsers(FdkDictMaintUpdateDictionaryAdminUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryAdminUsersResponse> FdkDictMaintUpdateDictionaryAdminUsersAsync(FdkDictMaintUpdateDictionaryAdminUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDumpObjectsResponse FdkDumpObjects(FdkDumpObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDumpObjectsResponse> FdkDumpObjectsAsync(FdkDumpObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInvokeXmlResponse FdkInvokeXml(FdkInvokeXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInvokeXmlResponse> FdkInvokeXmlAsync(FdkInvokeXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAllWorkflowsForDocumentResponse FdkGetAllWorkflowsForDocument(FdkGetAllWorkflowsForDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetDocbaseListResponse FdkGetDocbaseList(FdkGetDocbaseListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetDocbaseListResponse> FdkGetDocbaseListAsync(FdkGetDocbaseListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInitServiceResponse FdkInitService(FdkInitServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInitServiceResponse> FdkInitServiceAsync(FdkInitServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDeinitServiceResponse FdkDeinitService(FdkDeinitServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDeinitServiceResponse> FdkDeinitServiceAsync(FdkDeinitServiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetFdkDocbaseInfoResponse FdkGetFdkDocbaseInfo(FdkGetFdkDocbaseInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetFdkDocbaseInfoResponse> FdkGetFdkDocbaseInfoAsync(FdkGetFdkDocbaseInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetApplicationNamesForUserResponse FdkGetApplicationNamesForUser(FdkGetApplicationNamesForUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetApplicationNamesForUserResponse> FdkGetApplicationNamesForUserAsync(FdkGetApplicationNamesForUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetNlsPropertiesResponse FdkGetNlsProperties(FdkGetNlsPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetNlsPropertiesResponse> FdkGetNlsPropertiesAsync(FdkGetNlsPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkValidateActionResponse FdkValidateAction(FdkValidateActionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkValidateActionResponse> FdkValidateActionAsync(FdkValidateActionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkExecuteQueryResponse FdkExecuteQuery(FdkExecuteQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkExecuteQueryResponse> FdkExecuteQueryAsync(FdkExecuteQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkExecuteQueryXmlResponse FdkExecuteQueryXml(FdkExecuteQueryXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkExecuteQueryXmlResponse> FdkExecuteQueryXmlAsync(FdkExecuteQueryXmlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetFdkDocumentConfigsResponse FdkGetFdkDocumentConfigs(FdkGetFdkDocumentConfigsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetFdkDocumentConfigsResponse> FdkGetFdkDocumentConfigsAsync(FdkGetFdkDocumentConfigsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCreateObjectResponse FdkCreateObject(FdkCreateObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCreateObjectResponse> FdkCreateObjectAsync(FdkCreateObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCreateObjectCopyPropertiesResponse FdkCreateObjectCopyProperties(FdkCreateObjectCopyPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCreateObjectCopyPropertiesResponse> FdkCreateObjectCopyPropertiesAsync(FdkCreateObjectCopyPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkImportDocumentResponse FdkImportDocument(FdkImportDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkImportDocumentResponse> FdkImportDocumentAsync(FdkImportDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkImportDocumentMtomResponse FdkImportDocumentMtom(FdkImportDocumentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkImportDocumentMtomResponse> FdkImportDocumentMtomAsync(FdkImportDocumentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDestroyObjectResponse FdkDestroyObject(destroyObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDestroyObjectResponse> FdkDestroyObjectAsync(destroyObjectRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkFetchPropertiesResponse FdkFetchProperties(FdkFetchPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkFetchPropertiesResponse> FdkFetchPropertiesAsync(FdkFetchPropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkUpdatePropertiesResponse FdkUpdateProperties(FdkUpdatePropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkUpdatePropertiesResponse> FdkUpdatePropertiesAsync(FdkUpdatePropertiesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCopyDocumentResponse FdkCopyDocument(FdkCopyDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCopyDocumentResponse> FdkCopyDocumentAsync(FdkCopyDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCheckoutResponse FdkCheckout(FdkCheckoutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCheckoutResponse> FdkCheckoutAsync(FdkCheckoutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCheckoutMtomResponse FdkCheckoutMtom(FdkCheckoutMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkUnlockObjectsResponse FdkUnlockObjects(FdkUnlockObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkUnlockObjectsResponse> FdkUnlockObjectsAsync(FdkUnlockObjectsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCopyUserResponse FdkCopyUser(FdkCopyUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCopyUserResponse> FdkCopyUserAsync(FdkCopyUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCopyGroupResponse FdkCopyGroup(FdkCopyGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCopyGroupResponse> FdkCopyGroupAsync(FdkCopyGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetDomainsResponse FdkGetDomains(FdkGetDomainsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetDomainsResponse> FdkGetDomainsAsync(FdkGetDomainsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintAddDictionaryDefinitionResponse1 FdkDictMaintAddDictionaryDefinition(FdkDictMaintAddDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintAddDictionaryDefinitionResponse1> FdkDictMaintAddDictionaryDefinitionAsync(FdkDictMaintAddDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintAddDictionaryEntryResponse1 FdkDictMaintAddDictionaryEntry(FdkDictMaintAddDictionaryEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintAddDictionaryEntryResponse1> FdkDictMaintAddDictionaryEntryAsync(FdkDictMaintAddDictionaryEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintChangeDictionaryEntryStatusResponse1 FdkDictMaintChangeDictionaryEntryStatus(FdkDictMaintChangeDictionaryEntryStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintChangeDictionaryEntryStatusResponse1> FdkDictMaintChangeDictionaryEntryStatusAsync(FdkDictMaintChangeDictionaryEntryStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintDeleteDictionaryDefinitionResponse FdkDictMaintDeleteDictionaryDefinition(FdkDictMaintDeleteDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryDefinitionResponse> FdkDictMaintDeleteDictionaryDefinitionAsync(FdkDictMaintDeleteDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintDeleteDictionaryEntryResponse FdkDictMaintDeleteDictionaryEntry(FdkDictMaintDeleteDictionaryEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintDeleteDictionaryEntryResponse> FdkDictMaintDeleteDictionaryEntryAsync(FdkDictMaintDeleteDictionaryEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetAuditTrailEntriesResponse FdkDictMaintGetAuditTrailEntries(FdkDictMaintGetAuditTrailEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetAuditTrailEntriesResponse> FdkDictMaintGetAuditTrailEntriesAsync(FdkDictMaintGetAuditTrailEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetDictionaryDefinitionsResponse FdkDictMaintGetDictionaryDefinitions(FdkDictMaintGetDictionaryDefinitionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryDefinitionsResponse> FdkDictMaintGetDictionaryDefinitionsAsync(FdkDictMaintGetDictionaryDefinitionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintGetDictionaryEntriesResponse FdkDictMaintGetDictionaryEntries(FdkDictMaintGetDictionaryEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintGetDictionaryEntriesResponse> FdkDictMaintGetDictionaryEntriesAsync(FdkDictMaintGetDictionaryEntriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintUpdateDictionaryDefinitionResponse FdkDictMaintUpdateDictionaryDefinition(FdkDictMaintUpdateDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintUpdateDictionaryDefinitionResponse> FdkDictMaintUpdateDictionaryDefinitionAsync(FdkDictMaintUpdateDictionaryDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintAddRelationshipDefinitionResponse FdkDictMaintAddRelationshipDefinition(FdkDictMaintAddRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintAddRelationshipDefinitionResponse> FdkDictMaintAddRelationshipDefinitionAsync(FdkDictMaintAddRelationshipDefinitionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintAddRelationshipEntryResponse FdkDictMaintAddRelationshipEntry(FdkDictMaintAddRelationshipEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintAddRelationshipEntryResponse> FdkDictMaintAddRelationshipEntryAsync(FdkDictMaintAddRelationshipEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDictMaintChangeRelationshipEntryStatusResponse FdkDictMaintChangeRelationshipEntryStatus(FdkDictMaintChangeRelationshipEntryStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDictMaintChangeRelationshipEntryStatusResponse> FdkDictMaintChangeRelationshipEntryStatusAsync(FdkDictMaintChangeRelationshipEntryStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateAddVirtualChildrenToModelResponse> FdkChangeStateAddVirtualChildrenToModelAsync(FdkChangeStateAddVirtualChildrenToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateRemoveDocumentsFromModelResponse FdkChangeStateRemoveDocumentsFromModel(FdkChangeStateRemoveDocumentsFromModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateRemoveDocumentsFromModelResponse> FdkChangeStateRemoveDocumentsFromModelAsync(FdkChangeStateRemoveDocumentsFromModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateGetWorkflowsResponse FdkChangeStateGetWorkflows(FdkChangeStateGetWorkflowsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateGetWorkflowsResponse> FdkChangeStateGetWorkflowsAsync(FdkChangeStateGetWorkflowsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateGetWorkflowInfoResponse FdkChangeStateGetWorkflowInfo(FdkChangeStateGetWorkflowInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateGetWorkflowInfoResponse> FdkChangeStateGetWorkflowInfoAsync(FdkChangeStateGetWorkflowInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateValidateForWorkflowResponse FdkChangeStateValidateForWorkflow(FdkChangeStateValidateForWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateValidateForWorkflowResponse> FdkChangeStateValidateForWorkflowAsync(FdkChangeStateValidateForWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateValidateForTrainingResponse FdkChangeStateValidateForTraining(FdkChangeStateValidateForTrainingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateValidateForTrainingResponse> FdkChangeStateValidateForTrainingAsync(FdkChangeStateValidateForTrainingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateExecuteResponse FdkChangeStateExecute(FdkChangeStateExecuteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateExecuteResponse> FdkChangeStateExecuteAsync(FdkChangeStateExecuteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateIsSingleDocumentInWorkflowResponse FdkChangeStateIsSingleDocumentInWorkflow(FdkChangeStateIsSingleDocumentInWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateIsSingleDocumentInWorkflowResponse> FdkChangeStateIsSingleDocumentInWorkflowAsync(FdkChangeStateIsSingleDocumentInWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateValidateResponse FdkChangeStateValidate(FdkChangeStateValidateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateValidateResponse> FdkChangeStateValidateAsync(FdkChangeStateValidateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateRunPreconditionsResponse FdkChangeStateRunPreconditions(FdkChangeStateRunPreconditionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateRunPreconditionsResponse> FdkChangeStateRunPreconditionsAsync(FdkChangeStateRunPreconditionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateGetRecipientQueriesResponse FdkChangeStateGetRecipientQueries(FdkChangeStateGetRecipientQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateGetRecipientQueriesResponse> FdkChangeStateGetRecipientQueriesAsync(FdkChangeStateGetRecipientQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkReassignWorkGetFromUserQueriesResponse FdkReassignWorkGetFromUserQueries(FdkReassignWorkGetFromUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkReassignWorkGetFromUserQueriesResponse> FdkReassignWorkGetFromUserQueriesAsync(FdkReassignWorkGetFromUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkReassignWorkGetToUserQueriesResponse FdkReassignWorkGetToUserQueries(FdkReassignWorkGetToUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkReassignWorkGetToUserQueriesResponse> FdkReassignWorkGetToUserQueriesAsync(FdkReassignWorkGetToUserQueriesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkReassignWorkGetTasksForUserResponse FdkReassignWorkGetTasksForUser(FdkReassignWorkGetTasksForUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkReassignWorkGetTasksForUserResponse> FdkReassignWorkGetTasksForUserAsync(FdkReassignWorkGetTasksForUserRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkReassignWorkResponse FdkReassignWork(FdkReassignWorkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkReassignWorkResponse> FdkReassignWorkAsync(FdkReassignWorkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxGetInboxTaskResponse FdkInboxGetInboxTask(FdkInboxGetInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxGetInboxTaskResponse> FdkInboxGetInboxTaskAsync(FdkInboxGetInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCheckoutMtomResponse> FdkCheckoutMtomAsync(FdkCheckoutMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetCheckinOperationOptionsResponse FdkGetCheckinOperationOptions(FdkGetCheckinOperationOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetCheckinOperationOptionsResponse> FdkGetCheckinOperationOptionsAsync(FdkGetCheckinOperationOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCheckinResponse FdkCheckin(FdkCheckinRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCheckinResponse> FdkCheckinAsync(FdkCheckinRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCheckinMtomResponse FdkCheckinMtom(FdkCheckinMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCheckinMtomResponse> FdkCheckinMtomAsync(FdkCheckinMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCancelCheckoutResponse FdkCancelCheckout(FdkCancelCheckoutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCancelCheckoutResponse> FdkCancelCheckoutAsync(FdkCancelCheckoutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAnnotationServerPostDataResponse FdkGetAnnotationServerPostData(FdkGetAnnotationServerPostDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAnnotationServerPostDataResponse> FdkGetAnnotationServerPostDataAsync(FdkGetAnnotationServerPostDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetContentInfoResponse FdkGetContentInfo(FdkGetContentInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetContentInfoResponse> FdkGetContentInfoAsync(FdkGetContentInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetContentResponse FdkGetContent(FdkGetContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetContentResponse> FdkGetContentAsync(FdkGetContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetContentMtomResponse FdkGetContentMtom(FdkGetContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetContentMtomResponse> FdkGetContentMtomAsync(FdkGetContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSetContentResponse FdkSetContent(FdkSetContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSetContentResponse> FdkSetContentAsync(FdkSetContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSetContentMtomResponse FdkSetContentMtom(FdkSetContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSetContentMtomResponse> FdkSetContentMtomAsync(FdkSetContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkViewContentResponse FdkViewContent(FdkViewContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkViewContentResponse> FdkViewContentAsync(FdkViewContentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkViewContentMtomResponse FdkViewContentMtom(FdkViewContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkViewContentMtomResponse> FdkViewContentMtomAsync(FdkViewContentMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetMultiUseTicketResponse FdkGetMultiUseTicket(FdkGetMultiUseTicketRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetMultiUseTicketResponse> FdkGetMultiUseTicketAsync(FdkGetMultiUseTicketRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStatusResponse FdkChangeStatus(FdkChangeStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStatusResponse> FdkChangeStatusAsync(FdkChangeStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateGetChangeStateModelResponse FdkChangeStateInitModel(FdkChangeStateGetChangeStateModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateGetChangeStateModelResponse> FdkChangeStateInitModelAsync(FdkChangeStateGetChangeStateModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateAddDocumentsToModelResponse FdkChangeStateAddDocumentsToModel(FdkChangeStateAddDocumentsToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateAddDocumentsToModelResponse> FdkChangeStateAddDocumentsToModelAsync(FdkChangeStateAddDocumentsToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateAddRelatedDocumentsToModelResponse FdkChangeStateAddRelatedDocumentsToModel(FdkChangeStateAddRelatedDocumentsToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkChangeStateAddRelatedDocumentsToModelResponse> FdkChangeStateAddRelatedDocumentsToModelAsync(FdkChangeStateAddRelatedDocumentsToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkChangeStateAddVirtualChildrenToModelResponse FdkChangeStateAddVirtualChildrenToModel(FdkChangeStateAddVirtualChildrenToModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxRefreshInboxTaskResponse FdkInboxRefreshInboxTask(FdkInboxRefreshInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxRefreshInboxTaskResponse> FdkInboxRefreshInboxTaskAsync(FdkInboxRefreshInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxUpdateAttachmentProgressStatusResponse FdkInboxUpdateAttachmentProgressStatus(FdkInboxUpdateAttachmentProgressStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxUpdateAttachmentProgressStatusResponse> FdkInboxUpdateAttachmentProgressStatusAsync(FdkInboxUpdateAttachmentProgressStatusRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxFinishInboxTaskResponse FdkInboxFinishInboxTask(FdkInboxFinishInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxFinishInboxTaskResponse> FdkInboxFinishInboxTaskAsync(FdkInboxFinishInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxGetUserQueriesForDelegateInboxTaskResponse FdkInboxGetUserQueriesForDelegateInboxTask(FdkInboxGetUserQueriesForDelegateInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxGetUserQueriesForDelegateInboxTaskResponse> FdkInboxGetUserQueriesForDelegateInboxTaskAsync(FdkInboxGetUserQueriesForDelegateInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxDelegateInboxTaskResponse FdkInboxDelegateInboxTask(FdkInboxDelegateInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxDelegateInboxTaskResponse> FdkInboxDelegateInboxTaskAsync(FdkInboxDelegateInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxGetUserQueriesForRepeatInboxTaskResponse FdkInboxGetUserQueriesForRepeatInboxTask(FdkInboxGetUserQueriesForRepeatInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxGetUserQueriesForRepeatInboxTaskResponse> FdkInboxGetUserQueriesForRepeatInboxTaskAsync(FdkInboxGetUserQueriesForRepeatInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInboxRepeatInboxTaskResponse FdkInboxRepeatInboxTask(FdkInboxRepeatInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInboxRepeatInboxTaskResponse> FdkInboxRepeatInboxTaskAsync(FdkInboxRepeatInboxTaskRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkForceWorkflowTaskCompletionResponse FdkForceWorkflowTaskCompletion(FdkForceWorkflowTaskCompletionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkForceWorkflowTaskCompletionResponse> FdkForceWorkflowTaskCompletionAsync(FdkForceWorkflowTaskCompletionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAssociatedWorkflowsResponse FdkGetAssociatedWorkflows(FdkGetAssociatedWorkflowsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAssociatedWorkflowsResponse> FdkGetAssociatedWorkflowsAsync(FdkGetAssociatedWorkflowsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkViewRelationsResponse FdkViewRelations(FdkViewRelationsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkViewRelationsResponse> FdkViewRelationsAsync(FdkViewRelationsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkCreateRelationResponse FdkCreateRelation(FdkCreateRelationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkCreateRelationResponse> FdkCreateRelationAsync(FdkCreateRelationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkDeleteRelationByIdResponse FdkDeleteRelationById(FdkDeleteRelationByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkDeleteRelationByIdResponse> FdkDeleteRelationByIdAsync(FdkDeleteRelationByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkRegisterInterestResponse FdkRegisterInterest(FdkRegisterInterestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkRegisterInterestResponse> FdkRegisterInterestAsync(FdkRegisterInterestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPublicSavedSearchExecuteResponse FdkPublicSavedSearchExecute(FdkPublicSavedSearchExecuteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPublicSavedSearchExecuteResponse> FdkPublicSavedSearchExecuteAsync(FdkPublicSavedSearchExecuteRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSubscribeResponse FdkSubscribe(FdkSubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSubscribeResponse> FdkSubscribeAsync(FdkSubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkUnsubscribeResponse FdkUnsubscribe(FdkUnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkUnsubscribeResponse> FdkUnsubscribeAsync(FdkUnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkQueueForRenditionResponse FdkQueueForRendition(FdkQueueForRenditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkQueueForRenditionResponse> FdkQueueForRenditionAsync(FdkQueueForRenditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintResponse FdkPrint(FdkPrintRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkPrintResponse> FdkPrintAsync(FdkPrintRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkPrintGetPrintModelResponse FdkPrintGetPrintModel(FdkPrintGetPrintModelRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAllWorkflowsForDocumentResponse> FdkGetAllWorkflowsForDocumentAsync(FdkGetAllWorkflowsForDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetDocumentsInWorkflowResponse FdkGetDocumentsInWorkflow(FdkGetDocumentsInWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetDocumentsInWorkflowResponse> FdkGetDocumentsInWorkflowAsync(FdkGetDocumentsInWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkAbortWorkflowResponse FdkAbortWorkflow(FdkAbortWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkAbortWorkflowResponse> FdkAbortWorkflowAsync(FdkAbortWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkHaltWorkflowResponse FdkHaltWorkflow(FdkHaltWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkHaltWorkflowResponse> FdkHaltWorkflowAsync(FdkHaltWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkResumeWorkflowResponse FdkResumeWorkflow(FdkResumeWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkResumeWorkflowResponse> FdkResumeWorkflowAsync(FdkResumeWorkflowRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkSetWorkflowSupervisorResponse FdkSetWorkflowSupervisor(FdkSetWorkflowSupervisorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkSetWorkflowSupervisorResponse> FdkSetWorkflowSupervisorAsync(FdkSetWorkflowSupervisorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetUsersResponse FdkGetUsers(FdkGetUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetUsersResponse> FdkGetUsersAsync(FdkGetUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetGroupChildrenResponse FdkGetGroupChildren(FdkGetGroupChildrenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetGroupChildrenResponse> FdkGetGroupChildrenAsync(FdkGetGroupChildrenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetFilteredUsersResponse FdkGetFilteredUsers(FdkGetFilteredUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetFilteredUsersResponse> FdkGetFilteredUsersAsync(FdkGetFilteredUsersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetFilteredGroupChildrenResponse FdkGetFilteredGroupChildren(FdkGetFilteredGroupChildrenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetFilteredGroupChildrenResponse> FdkGetFilteredGroupChildrenAsync(FdkGetFilteredGroupChildrenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAuditTrailReportResponse FdkGetAuditTrailReport(FdkGetAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAuditTrailReportResponse> FdkGetAuditTrailReportAsync(FdkGetAuditTrailReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetAuditTrailReportMtomResponse FdkGetAuditTrailReportMtom(FdkGetAuditTrailReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetAuditTrailReportMtomResponse> FdkGetAuditTrailReportMtomAsync(FdkGetAuditTrailReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetReportResponse FdkGetReport(FdkGetReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetReportResponse> FdkGetReportAsync(FdkGetReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetReportMtomResponse FdkGetReportMtom(FdkGetReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetReportMtomResponse> FdkGetReportMtomAsync(FdkGetReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetSearchReportResponse FdkGetSearchReport(FdkGetSearchReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetSearchReportResponse> FdkGetSearchReportAsync(FdkGetSearchReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetSearchReportMtomResponse FdkGetSearchReportMtom(FdkGetSearchReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkGetSearchReportMtomResponse> FdkGetSearchReportMtomAsync(FdkGetSearchReportMtomRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkGetFdkViewQueryResponse FdkGetFdkViewQuery(FdkGetFdkViewQueryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        FdkInvokeXmlMtomDataBundle FdkInvokeXmlMtom(FdkInvokeXmlMtomDataBundle input);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<FdkInvokeXmlMtomDataBundle> FdkInvokeXmlMtomAsync(FdkInvokeXmlMtomDataBundle input);
    }
}
